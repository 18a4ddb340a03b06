/*
 * Describes a drive by letter, label, serial, type, capacity and free space. Drives sort by letter
 * and display as 'letter [label]', or as just the letter when there is no label.
 */
using System;

namespace SoltaRia.AEM.Domain
{
    public class LogicalDrive : IComparable
    {
        public string Letter { get; set; }
        public string Label { get; set; }
        public string Serial { get; set; }
        public Int64 Capasity { get; set; }
        public string DriveType { get; set; }
        public Int64 FreeSpace { get; set; }
        
        /// <summary>
        /// Orders by letter using an ordinal, case-insensitive comparison, so 'c' and 'C' compare
        /// equal. Any argument that is not a LogicalDrive, including null, makes this drive sort
        /// first.
        /// </summary>
        public int CompareTo(object obj)
        {
            LogicalDrive drive = obj as LogicalDrive;
            if (drive != null)
                return string.Compare(Letter, drive.Letter, StringComparison.OrdinalIgnoreCase);
            else
                return -1;
        }

        public override string ToString()
        {
            return !String.IsNullOrEmpty(Label) ? string.Format("{0} [{1}]", this.Letter, this.Label) : Letter;
        }
    }

}
