/*
 * Translates between transfer-line sense values and the property names they are known by, and
 * supplies a key/name pair that displays and sorts by its name. GetTransferSenseByProp passes a
 * reflected property's name to GetTransferSenseByName, and GetPropNameBySense goes the other way,
 * so a property named after a sense can be mapped to the enum and back. CKeyName holds a key and a
 * display name, and only the name is used for its text and ordering.
 */
using System;
using lanvaria.Objects;
using System.Windows.Forms;
using System.Reflection;

namespace galriTra.Management.ScriptRedactors
{
  public class Redactor
  {

    /// <summary>
    /// The private constructor keeps the class from being instantiated, since all of its members
    /// are static.
    /// </summary>
    private Redactor( )
    {
    }

    public static ETransferLineSense GetTransferSenseByName( string name )
    {
      // Each comparison below is an exact, case-sensitive string equality, so an unmatched name
      // such as "transferBusy", "Pairs" or null keeps this Transfer default.
      ETransferLineSense tsense = ETransferLineSense.Transfer;
      if( name == "Transfer" ) tsense = ETransferLineSense.Transfer;
      else if( name == "TransferTrue" ) tsense = ETransferLineSense.TransferTrue;
      else if( name == "TransferFalse" ) tsense = ETransferLineSense.TransferFalse;
      else if( name == "TransferBusy" ) tsense = ETransferLineSense.TransferBusy;
      else if( name == "TransferNotRespond" ) tsense = ETransferLineSense.TransferNotRespond;
      else if( name == "TransferTimeout" ) tsense = ETransferLineSense.TransferTimeout;
      else if( name == "TransferMaxCountExceed" ) tsense = ETransferLineSense.TransferMaxCountExceed;
      else if( name == "TransferOutPeriod" ) tsense = ETransferLineSense.TransferOutPeriod;
      else if( name == "TransferOutTimeTable" ) tsense = ETransferLineSense.TransferOutTimeTable;
      else if( name == "TransferTaskNotFound" ) tsense = ETransferLineSense.TransferTaskNotFound;
      else if( name == "TransferParameters" ) tsense = ETransferLineSense.TransferParameters;
      else if( name == "TransferError" ) tsense = ETransferLineSense.TransferError;

      return tsense;
    }

    public static ETransferLineSense GetTransferSenseByProp( PropertyInfo pi )
    {
      // Only the property's name is used, not its type or value, so a property named TransferBusy
      // yields TransferBusy; pi must not be null.
      return GetTransferSenseByName( pi.Name );
    }

    public static string GetPropNameBySense(ETransferLineSense sense)
    {
      string name = "";
      switch (sense)
      {
        case ETransferLineSense.TransferFalse:
          name = "TransferFalse";
          break;
        case ETransferLineSense.TransferTrue:
          name = "TransferTrue";
          break;       
        case ETransferLineSense.TransferNotRespond:
          name = "TransferNotRespond";
          break;        
        case ETransferLineSense.TransferTimeout:
          name = "TransferTimeout";
          break;        
        case ETransferLineSense.TransferBusy:
          name = "TransferBusy";
          break;        
        // TransferAsync shares the name Transfer, so passing that name back through
        // GetTransferSenseByName gives Transfer rather than TransferAsync; "Pairs" below is not
        // matched there either and also comes back as Transfer.
        case ETransferLineSense.Transfer:
        case ETransferLineSense.TransferAsync:
          name = "Transfer";
          break;       
        case ETransferLineSense.TransferPairs:
          name = "Pairs";
          break;        
        case ETransferLineSense.TransferParameters:
          name = "TransferParameters";
          break;
        case ETransferLineSense.TransferMaxCountExceed:
          name = "TransferMaxCountExceed";
          break;
        case ETransferLineSense.TransferOutPeriod:
          name = "TransferOutPeriod";
          break;
        case ETransferLineSense.TransferOutTimeTable:
          name = "TransferOutTimeTable";
          break;
        case ETransferLineSense.TransferTaskNotFound:
          name = "TransferTaskNotFound";
          break;
        case ETransferLineSense.TransferError:
          name = "TransferError";
          break;
        // Any enum value without a case gives an empty string.
        default:
          name = "";
          break;
      }

      return name;
    }

  }

    /// <summary>
    /// Key is carried alongside the name but takes no part in ToString or CompareTo, so lists show
    /// and order these items by Name alone.
    /// </summary>
    public class CKeyName : System.IComparable
    {
      public string Key
      {
        get
        {
          return m_Key;
        }
        set
        {
          m_Key = value;
        }
      }

      public string Name
      {
        get
        {
          return m_Name;
        }
        set
        {
          m_Name = value;
        }
      }

      private string m_Key = "";
      public string m_Name = "";

      public CKeyName()
      {
      }

      public CKeyName(string key, string name)
      {
        m_Key = key;
        m_Name = name;
      }

      public override string ToString()
      {
        return m_Name;
      }

      public int CompareTo(object obj)
      {
        // Compares this name with obj.ToString() using culture-sensitive string comparison; for
        // another CKeyName that is its Name, so "Alpha" against "Beta" gives a negative result,
        // and a null obj throws NullReferenceException.
        return m_Name.CompareTo(obj.ToString());
      }

    }


}
