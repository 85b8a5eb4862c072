// Stand-in for the host SDK's image objects. The host reads DICOM files; here a study is read
// from a JSON file instead (see README): its patient module and, in slot order, up to four images
// with their DICOM attributes under their keywords and their pixel values, null for an absent slot.
using System;
using System.IO;
using Newtonsoft.Json.Linq;
using NovelAnnoModule;

namespace NovelImageObjectNS
{
    public class NovelImageContainer
    {
        public NovelImageContainer ParentImageContainer { get; set; }
    }

    public class PatientModule
    {
        public string PatientID { get; set; }
        public string PatientName { get; set; }
        public string PatientBirthDate { get; set; }
        public string PatientSex { get; set; }
    }

    public class NovelStudy : NovelImageContainer
    {
        public PatientModule patientModule { get; set; }

        /// <summary>
        /// Gives the study's four slots: anterior, full syringe, empty syringe, injection site.
        /// Each instance's parent is a series whose parent is the study.
        /// </summary>
        public static NovelInstance[] Load(string strFileName)
        {
            JObject o = JObject.Parse(File.ReadAllText(strFileName));
            NovelStudy study = new NovelStudy() { patientModule = o["patientModule"].ToObject<PatientModule>() };
            NovelImageContainer series = new NovelImageContainer() { ParentImageContainer = study };
            NovelInstance[] insts = new NovelInstance[4];
            JArray images = (JArray)o["images"];
            for (int i = 0; i < images.Count && i < insts.Length; i++)
            {
                if (images[i].Type != JTokenType.Null)
                {
                    insts[i] = new NovelInstance() { DcmFileObj = images[i].ToObject<DcmFile>(), ParentImageContainer = series };
                }
            }
            return insts;
        }
    }

    /// <summary>
    /// The attributes of one image, named by their DICOM keywords. RadionuclideTotalDose is in
    /// MBq, ActualFrameDuration in ms, PixelSpacing in mm (row, column); PixelData holds
    /// Rows x Columns values, row by row.
    /// </summary>
    public class DcmFile
    {
        public string Modality { get; set; }
        public string[] ImageType { get; set; }
        public DateTime AcquisitionDateTime { get; set; }
        public int ActualFrameDuration { get; set; }
        public string CodeValue { get; set; }
        public string CodeMeaning { get; set; }
        public double RadionuclideTotalDose { get; set; }
        public uint Rows { get; set; }
        public uint Columns { get; set; }
        public double[] PixelSpacing { get; set; }
        public int BitsAllocated { get; set; }
        public int BitsStored { get; set; }
        public int PixelRepresentation { get; set; }
        public int[] PixelData { get; set; }
    }

    public class NovelInstance : NovelImageContainer
    {
        public DcmFile DcmFileObj { get; set; }
        public NovelAnnoContainer AnnoContainer { get; } = new NovelAnnoContainer();
        public uint Width { get { return DcmFileObj.Columns; } }
        public uint Height { get { return DcmFileObj.Rows; } }
        public double[] PixelSpacing { get { return DcmFileObj.PixelSpacing; } }

        public bool IsSigned()
        {
            return DcmFileObj.PixelRepresentation == 1;
        }
        public int GetBitsStored()
        {
            return DcmFileObj.BitsStored;
        }
        public int GetBitsAllocated()
        {
            return DcmFileObj.BitsAllocated;
        }

        /// <summary>
        /// The stored pixel bytes (little endian, BitsAllocated / 8 bytes a pixel) read as T.
        /// </summary>
        public T[] GetPixelData<T>() where T : struct
        {
            int nBytesPerPixel = GetBitsAllocated() / 8;
            int[] values = DcmFileObj.PixelData;
            byte[] bytes = new byte[values.Length * nBytesPerPixel];
            for (int i = 0; i < values.Length; i++)
            {
                for (int b = 0; b < nBytesPerPixel; b++)
                {
                    bytes[i * nBytesPerPixel + b] = (byte)(values[i] >> (8 * b));
                }
            }
            T[] pixels = new T[Width * Height];
            Buffer.BlockCopy(bytes, 0, pixels, 0, Math.Min(bytes.Length, Buffer.ByteLength(pixels)));
            return pixels;
        }
    }
}
