/*
 * Runs a text command server with a top-level table of named handlers, where card commands are
 * forwarded to one sub-table per card type. PING, NUMCARDS, VERSION and CARDINFO take no arguments
 * and return their reply string directly. C, M1, M2, H1, H2 and P1 read the first argument as an
 * index into Core.Cards and move the data offset past it. They then put that card in data.Extra
 * and pass the same CommandData to a sub-table, whose handlers see the card and the remaining
 * arguments. C picks the sub-table from the card's runtime type, while the other five routers
 * always use the table their name selects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Runtime.CompilerServices;
using Obvavia.LLII_Core;
using Obvavia.LLII_Server;


namespace TelleBex.Server
{
    public class LL2Server : CommandServer
    {
        /// <summary>
        /// Here we create the overall CommandTable 
        /// </summary>
        /// <param name="options"></param>
        public LL2Server(ServerOptions options) : base(options)
        {
            var core = new Dictionary<string, CommandTable.CommandDelegate>
            {
                {"PING", Ping},
                {"NUMCARDS", NumCards},
                {"CARDINFO", CardInfo},
                {"VERSION", Version},
                {"C", C},
                {"M1", M1},
                {"M2", M2},
                {"H1", H1},
                {"H2", H2},
                {"P1", P1},
            };

            // Top-level table built from the names above; the five card tables below are also
            // built once here and shared by every request.
            _Commands = new CommandTable(core);

            // Initialize Card Command tables.
            _M1Table = new CommandTable(M1Commands.GetTable());
            _M2Table = new CommandTable(M2Commands.GetTable());
            _H1Table = new CommandTable(H1Commands.GetTable());
            _H2Table = new CommandTable(H2Commands.GetTable());
            _P1Table = new CommandTable(P1Commands.GetTable());


        }

        /// <summary>
        /// One table per card type, reached only through C or the matching router handler.
        /// </summary>
        CommandTable _M1Table;
        CommandTable _M2Table;
        CommandTable _H1Table;
        CommandTable _H2Table;
        CommandTable _P1Table;

        #region Core LL2Commands
        private string Ping(CommandData data)
        {
            if (data.Length == 0)
            {
                // A fixed reply string; passing any argument returns the argument-count error
                // instead.
                return "1511";
            }
            else
            {
                return data.InvalidNumArgs();
            }
        }

        private string NumCards(CommandData data)
        {
            if (data.Length == 0)
            {
                // Counts the cards in Core.Cards, so with three cards the reply is "3".
                return string.Format("{0}", Core.Cards.Count());
            }
            else
            {
                return data.InvalidNumArgs();
            }
        }

        private string Version(CommandData data)
        {
            if (data.Length == 0)
            {
                Version ver = Assembly.GetExecutingAssembly().GetName().Version;
                return string.Format("{0}", ver);
            }
            else
            {
                return data.InvalidNumArgs();
            }
        }

        private string CardInfo(CommandData data)
        {
            if (data.Length == 0)
            {
                StringBuilder sb = new StringBuilder();
                // Joins each card's raw type with commas and no trailing comma: three cards give
                // "a,b,c" and zero cards give an empty string.
                for (int i = 0; i < Core.Cards.Count(); i++)
                {
                    sb.AppendFormat("{0}", Core.Cards[i].GetRawType());
                    if (i != (Core.Cards.Count() - 1))
                    {
                        sb.Append(",");
                    }
                }
                return sb.ToString();
            }
            else
            {
                return data.InvalidNumArgs();
            }
        }

        /// <summary>
        /// A request for a channel -- We must determine whether it is Motion or Heater
        /// Once we determine which command table we need, send the table and the remaining data
        /// to the corresponding command table
        /// </summary>
        private string C(CommandData data)
        {
            if(data.Length >= 1)
            {
                int ch = data.Get<int>(0);
                // Moves past the channel index so the sub-table parses its own command and
                // arguments from the next position.
                data.IncrementOffset();
                
                var card = Core.Cards[ch];
                
                // Sub-table handlers take their target card from Extra rather than reading the
                // index again.
                data.Extra = card;
                // The first matching type wins, so a card that is an instance of several of these
                // types goes to the earliest table listed.
                if (card is MotionCard)
                {
                    return _M1Table.ProcessCommand(data);
                }
                else if (card is Motion2Card)
                {
                    return _M2Table.ProcessCommand(data);
                }
                else if (card is HeaterCard)
                {
                    return _H1Table.ProcessCommand(data);
                }
                else if (card is Heater2Card)
                {
                    return _H2Table.ProcessCommand(data);
                }
                else if (card is PerfusionCard)
                {
                    return _P1Table.ProcessCommand(data);
                }
                else
                {
                    // Error reply for a card whose type matches none of the five tables.
                    return "E5";
                }
            }
            // Reached when no channel index was supplied.
            return data.InvalidNumArgs();
        }

        private string M1(CommandData data)
        {
            if (data.Length >= 1)
            {
                // Same index, offset and Extra steps as C, but the table is fixed by the command
                // name whatever the card's type.
                int ch = data.Get<int>(0);
                data.IncrementOffset();

                data.Extra = Core.Cards[ch];
                return _M1Table.ProcessCommand(data);
            }
            return data.InvalidNumArgs();
        }

        private string M2(CommandData data)
        {
            if (data.Length >= 1)
            {
                int ch = data.Get<int>(0);
                data.IncrementOffset();

                data.Extra = Core.Cards[ch];
                return _M2Table.ProcessCommand(data);
            }
            return data.InvalidNumArgs();
        }

        private string H1(CommandData data)
        {
             if (data.Length >= 1)
            {
                int ch = data.Get<int>(0);
                data.IncrementOffset();

                data.Extra = Core.Cards[ch];
                return _H1Table.ProcessCommand(data); ;
            }
             return data.InvalidNumArgs();
        }

        private string H2(CommandData data)
        {
            if (data.Length >= 1)
            {
                int ch = data.Get<int>(0);
                data.IncrementOffset();

                data.Extra = Core.Cards[ch];
                return _H2Table.ProcessCommand(data);
            }
            return data.InvalidNumArgs();
        }

        private string P1(CommandData data)
        {
            if (data.Length >= 1)
            {
                int ch = data.Get<int>(0);
                data.IncrementOffset();

                data.Extra = Core.Cards[ch];
                return _P1Table.ProcessCommand(data);
            }
            return data.InvalidNumArgs();
        }
        #endregion


    }
}
