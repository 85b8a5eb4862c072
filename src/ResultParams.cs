/*
 * Bindable result row holding a row tag and three values: left lobe, right lobe and both lobes.
 * Each setter stores its value and raises PropertyChanged with its own property name, so a bound
 * grid refreshes just that cell. The constructor sets all four fields without raising events. No
 * relation among the three values is enforced here; BothLobe is stored as given, not computed from
 * the other two.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace TUPTakenCore
{
    public class ResultParams : INotifyPropertyChanged
    {
        private string m_strTags = "";
        private double m_dLeftLobeVal = 0.0;
        private double m_dRightLobeVal = 0.0;
        private double m_dBothLobeVal = 0.0;
        /// <summary>
        /// Values are taken as passed, with no range or sign checks and no change notification.
        /// </summary>
        public ResultParams(string strRowTag, double dLeftLobeVal, double dRightLobeVal, double dBothLobeVal)
        {
            m_strTags = strRowTag;
            m_dLeftLobeVal = dLeftLobeVal;
            m_dRightLobeVal = dRightLobeVal;
            m_dBothLobeVal = dBothLobeVal;
        }
        public string RowTag
        {
            set
            {
                m_strTags = value;
                OnPropertyChanged("RowTag");
            }
            get
            {
                return m_strTags;
            }
        }
        public double LeftLobe
        {
            set
            {
                m_dLeftLobeVal = value;
                OnPropertyChanged("LeftLobe");
            }
            get
            {
                return m_dLeftLobeVal;
            }
        }
        public double RightLobe
        {
            set
            {
                m_dRightLobeVal = value;
                OnPropertyChanged("RightLobe");
            }
            get
            {
                return m_dRightLobeVal;
            }
        }
        public double BothLobe
        {
            set
            {
                m_dBothLobeVal = value;
                OnPropertyChanged("BothLobe");
            }
            get
            {
                return m_dBothLobeVal;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Setters pass names that match their property names exactly, which binding needs in order
        /// to find the changed cell. Without a handler, nothing happens.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName]string name = null)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
    }
}
