/*
 * Plain data holders. ParamInfo, PrinterInfo and CRSpeedItem carry DataContract attributes, so a
 * data contract serializer reads and writes only their DataMember properties. PrintMode and
 * ChildProcessArg have no contract attributes.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace MDFPatchPrint
{
    /// <summary>
    /// Each numeric setting comes as a value with its own Min and Max, such as Width with WidthMin
    /// and WidthMax.
    /// </summary>
    [DataContract]
    public class ParamInfo
    {
        [DataMember]
        public string Path { get; set; }
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public int Width { get; set; }
        [DataMember]
        public int WidthMin { get; set; }
        [DataMember]
        public int WidthMax { get; set; }
        [DataMember]
        public int IDFValueMax { get; set; }
        [DataMember]
        public int Interval { get; set; }
        [DataMember]
        public int IntervalMin { get; set; }
        [DataMember]
        public int IntervalMax { get; set; }
    }

    [DataContract]
    public class PrinterInfo
    {
        [DataMember]
        public string Path { get; set; }
        [DataMember]
        public int[] Inks { get; set; }
        [DataMember]
        public string ModelName { get; set; }
        /// <summary>
        /// Nullable, so a payload that lacks this member leaves it null, which stays distinct from
        /// an explicit false.
        /// </summary>
        [DataMember]
        public bool? HasAdvancedQuality { get; set; }
    }

    public class PrintMode
    {
        public string DisplayString { get; set; }
        public int Mode { get; set; }
        public string MedieType { get; set; }
        public string Resolution { get; set; }
        public string NPass { get; set; }
        public string UsedInk { get; set; }
        public int IDFValueRecommend { get; set; }
        public int Layer { get; set; }
        /// <summary>
        /// A set, so repeated chart names collapse to one entry, and membership tests match exact,
        /// case-sensitive strings.
        /// </summary>
        public HashSet<string> ValidCharts { get; set; }
        public int DefaultRlIdf { get; set; }
        public List<int> AdvancedQualities { get; set; }
    }

    public class ChildProcessArg
    {
        public string Dir { get; set; }
        public string Cmd { get; set; }
        public string Arg { get; set; }
        public string PrinterName { get; set; }
        public string DocName { get; set; }
        public string OutputFileName { get; set; }
    }

    [DataContract]
    public class CRSpeedItem
    {
        [DataMember]
        public string ModeName { get; set; }
        [DataMember]
        public int ModeValue { get; set; }
    }
}
