using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Obvavia.LLII_Core.Util
{
    /// <summary>
    /// The steps of a perfusion protocol being edited, kept in a file (.vcd2) of one line a step: valves, minutes, seconds.
    /// </summary>
    public class ProtocolStepsView : ObservableCollection<ProtocolStep>
    {
        /// <summary>
        /// The steps, to be given to <see cref="PerfusionCard.Protocol"/>.
        /// </summary>
        public List<ProtocolStep> GetProtocol()
        {
            return this.ToList();
        }

        /// <summary>
        /// Replaces the steps with those of the file <paramref name="path"/>.
        /// </summary>
        public void Open(string path)
        {
            Clear();
            foreach (string line in File.ReadAllLines(path).Where(l => !String.IsNullOrWhiteSpace(l)))
            {
                string[] str = line.Split(null as char[], StringSplitOptions.RemoveEmptyEntries);
                Add(new ProtocolStep()
                {
                    ValveState = Convert.ToUInt16(str[0], new CultureInfo("en-US")),
                    Time = new TimeSpan(0, Convert.ToInt32(str[1], new CultureInfo("en-US")), Convert.ToInt32(str[2], new CultureInfo("en-US")))
                });
            }
        }

        /// <summary>
        /// Writes the steps to the file <paramref name="file"/>.
        /// </summary>
        public void Save(string file)
        {
            File.WriteAllLines(file, this.ToList().Select(s => s.ValveState.ToString(new CultureInfo("en-US")) + "\t" +
                                                              ((int)s.Time.TotalMinutes).ToString(new CultureInfo("en-US")) + "\t" +
                                                              s.Time.Seconds.ToString(new CultureInfo("en-US"))));
        }
    }
}
