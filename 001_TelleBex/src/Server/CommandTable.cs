using System;
using System.Collections.Generic;

namespace Obvavia.LLII_Server
{
    /// <summary>
    /// Finds the command named by the current word and runs it on the words after it.
    /// Answers: E1 unknown command, E2 wrong number of arguments (<see cref="CommandData.InvalidNumArgs"/>),
    /// E3 the command failed on that value (e.g. no card at that index), E4 an argument that can't be read
    /// (<see cref="ArgumentErrorException"/>, with its sub code).
    /// </summary>
    public class CommandTable
    {
        private const string UNKNOWN_COMMAND = "E1";
        private const string FAILED = "E3";

        public delegate string CommandDelegate(CommandData data);

        private readonly Dictionary<string, CommandDelegate> _Table;

        public CommandTable(Dictionary<string, CommandDelegate> table)
        {
            _Table = table;
        }

        /// <summary>
        /// Runs the command named by the current word.
        /// </summary>
        /// <returns>The command's answer, or an error code</returns>
        public string ProcessCommand(CommandData data)
        {
            CommandDelegate command;
            if (data.Length == 0 || !_Table.TryGetValue(data.Get<string>(0), out command))
            {
                return UNKNOWN_COMMAND;
            }
            data.IncrementOffset();
            try
            {
                return command(data);
            }
            catch (ArgumentErrorException e)
            {
                return e.SubCode == null ? e.Message : e.Message + "," + e.SubCode;
            }
            catch (Exception)
            {
                return FAILED;
            }
        }
    }
}
