/*
 * Holds six yes/no flags that are set once in the constructor and exposed through getters only, so
 * an instance cannot change after it is built.
 */
namespace Briraria.Platform.Converter.Converters.TaskToPdf
{
    public class Prepare2DocxResult
    {
        /// <summary>
        /// All six parameters are bool and are assigned by position, so swapped arguments still
        /// compile and silently set the wrong flags.
        /// </summary>
        public Prepare2DocxResult(bool listSignersStamps, bool listSignersStampsDates
            , bool regNumStamp, bool regDateStamp, bool regNumDateStamp, bool facsimileSign)
        {
            this.ListSignersStamps = listSignersStamps;
            this.ListSignersStampsDates = listSignersStampsDates;
            this.RegNumStamp = regNumStamp;
            this.RegDateStamp = regDateStamp;
            this.RegNumDateStamp = regNumDateStamp;
            this.FacsimileSign = facsimileSign;
        }

        public bool ListSignersStamps { get; }
        public bool ListSignersStampsDates { get; }
        public bool RegNumStamp { get; }
        public bool RegDateStamp { get; }
        public bool RegNumDateStamp { get; }
        public bool FacsimileSign { get; }
    }
}
