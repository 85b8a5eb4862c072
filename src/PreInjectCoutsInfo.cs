/*
 * Bindable row that pairs a text tag with a number. Setting either property raises PropertyChanged
 * with that property's name, so a bound view refreshes that cell. The constructor assigns the
 * fields directly and raises no event.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace TUPTakenCore
{
    public class PreInjectCoutsInfo : INotifyPropertyChanged
    {
        private string m_strTag = "";
        private double m_dVal = 0.0;
        public PreInjectCoutsInfo(string strRowName, double dVal)
        {
            m_strTag = strRowName;
            m_dVal = dVal;
        }
        public string RowTag
        {
            set
            {
                m_strTag = value;
                OnPropertyChanged("RowTag");
            }
            get
            {
                return m_strTag;
            }
        }
        public double Val
        {
            set
            {
                m_dVal = value;
                OnPropertyChanged("Val");
            }
            get
            {
                return m_dVal;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The setters pass their names explicitly, so the CallerMemberName default is not used.
        /// With no subscribers, nothing is raised.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName]string name = null)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
    }
}
