/*
 * Converts between transition property names and ETransferLineSense values in both directions.
 * GetTransferSenseByProp hands a reflected property's name to GetTransferSenseByName, and
 * GetPropNameBySense goes the other way. The two maps are not exact inverses: some names and
 * senses collapse onto one value, so a round trip does not always return the starting value. The
 * private constructor leaves the class with static members only.
 */
using lanvaria.Objects;
using lanvaria;

namespace galriTra.Management.ScriptRedactors
{
    /// <summary>
    /// Редактор скрипта
    /// </summary>
    public class Redactor
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        private Redactor()
        {
        }

        /// <summary>
        /// Looks up the sense by exact, case-sensitive name. A name with no matching case, such as
        /// "transfer", "Pairs" or null, falls through the switch and returns the Transfer default.
        /// </summary>
        public static ETransferLineSense GetTransferSenseByName(string name)
        {
            // Starts with Transfer so that any unmatched name still returns a valid sense instead
            // of failing.
            ETransferLineSense TransferSense = ETransferLineSense.Transfer;

            switch (name)
            {
                case "Transfer":

                    TransferSense = ETransferLineSense.Transfer;
                    break;

                case "TransferTrue":
                    {
                        TransferSense = ETransferLineSense.TransferTrue;
                        break;
                    }

                // Both names give TransferFalse. So "TransferBack" becomes TransferFalse, and
                // GetPropNameBySense turns that back into "TransferFalse", not "TransferBack".
                case "TransferFalse":
                case "TransferBack":
                    {
                        TransferSense = ETransferLineSense.TransferFalse;
                        break;
                    }

                case "TransferBusy":
                    {
                        TransferSense = ETransferLineSense.TransferBusy;
                        break;
                    }

                case "TransferNotRespond":
                    {
                        TransferSense = ETransferLineSense.TransferNotRespond;
                        break;
                    }

                case "TransferTimeout":
                    {
                        TransferSense = ETransferLineSense.TransferTimeout;
                        break;
                    }

                case "TransferMaxCountExceed":
                    {
                        TransferSense = ETransferLineSense.TransferMaxCountExceed;
                        break;
                    }

                case "TransferOutPeriod":
                    {
                        TransferSense = ETransferLineSense.TransferOutPeriod;
                        break;
                    }

                case "TransferOutTimeTable":
                    {
                        TransferSense = ETransferLineSense.TransferOutTimeTable;
                        break;
                    }
                case "TransferTaskNotFound":
                    {
                        TransferSense = ETransferLineSense.TransferTaskNotFound;
                        break;
                    }
                case "TransferParameters":
                    {
                        TransferSense = ETransferLineSense.TransferParameters;
                        break;
                    }
                case "TransferError":
                    {
                        TransferSense = ETransferLineSense.TransferError;
                        break;
                    }
            }

            return TransferSense;
        }

        /// <summary>
        /// Only the property's Name is used, so the property must be named after a sense. A null pi
        /// throws NullReferenceException when Name is read.
        /// </summary>
        public static ETransferLineSense GetTransferSenseByProp(System.Reflection.PropertyInfo pi)
        {
            return GetTransferSenseByName(pi.Name);
        }

        /// <summary>
        /// Возвращает имя свойства по смыслу перехода
        /// </summary>
        public static string GetPropNameBySense(ETransferLineSense sense)
        {
            // Stays empty for senses with no case below, so callers can check for "" to find a
            // sense that has no property.
            string str = "";
            switch (sense)
            {
                case ETransferLineSense.TransferFalse:
                    {
                        str = "TransferFalse";
                        break;
                    }

                case ETransferLineSense.TransferTrue:
                    {
                        str = "TransferTrue";
                        break;
                    }

                case ETransferLineSense.TransferNotRespond:
                    {
                        str = "TransferNotRespond";
                        break;
                    }

                case ETransferLineSense.TransferTimeout:
                    {
                        str = "TransferTimeout";
                        break;
                    }

                case ETransferLineSense.TransferBusy:
                    {
                        str = "TransferBusy";
                        break;
                    }
                // TransferBack shares the "Transfer" name. Mapping that name back with
                // GetTransferSenseByName gives Transfer, so TransferBack is lost on a round trip.
                case ETransferLineSense.Transfer:
                case ETransferLineSense.TransferBack:
                    {
                        str = "Transfer";
                        break;
                    }
                // "Pairs" has no case in GetTransferSenseByName. Passing it back therefore gives
                // the Transfer default, not Pairs.
                case ETransferLineSense.Pairs:
                    {
                        str = "Pairs";
                        break;
                    }
                case ETransferLineSense.TransferParameters:
                    {
                        str = "TransferParameters";
                        break;
                    }
                case ETransferLineSense.TransferMaxCountExceed:
                    {
                        str = "TransferMaxCountExceed";
                        break;
                    }
                case ETransferLineSense.TransferOutPeriod:
                    {
                        str = "TransferOutPeriod";
                        break;
                    }
                case ETransferLineSense.TransferOutTimeTable:
                    {
                        str = "TransferOutTimeTable";
                        break;
                    }
                case ETransferLineSense.TransferTaskNotFound:
                    {
                        str = "TransferTaskNotFound";
                        break;
                    }
                case ETransferLineSense.TransferError:
                    {
                        str = "TransferError";
                        break;
                    }
                // Any sense not listed above, including values added to the enum later, gives an
                // empty string instead of an exception.
                default:
                    {
                        str = "";
                        break;
                    }
            }
            return str;
        }
    }
}
