/*
 * Wraps a bool with a display caption so it can sit in a combo box as an IComboTextField and be
 * converted through IConvertible. The three-argument constructor and the Value setter both take
 * the caption from the stored true or false caption, so the caption follows the value. The
 * two-argument constructor sets the caption directly and leaves both true/false captions empty.
 * Equals compares by bool value against another instance or a boxed bool, and by caption text
 * against anything else.
 */
using System;


namespace galriTra.CallCenter.Projects.Controls
{
    public class CComboTextBool : IConvertible,IComboTextField
    {
        private bool m_Value=false;
        private string m_Caption="";
        private string m_TrueCap = "";
        private string m_FalseCap = "";
        public CComboTextBool(bool val,string text)
        {
            m_Value=val;
            m_Caption=text;
        }
        /// <summary>
        /// The caption is computed through ToString(bool) only after both captions are stored; e.g.
        /// (true, "Yes", "No") gives the caption "Yes".
        /// </summary>
        public CComboTextBool(bool val,string trucap,string falscap)
        {
            m_TrueCap = trucap;
            m_FalseCap = falscap;
            m_Value = val;
            m_Caption = ToString(val);
        }
        public override bool Equals(object obj)
        {
            if (obj is CComboTextBool)
            {
                return Value.Equals((obj as CComboTextBool).Value);
            }
            else if (obj is bool)
            {
                return Value.Equals((bool)obj);
            }
            // Any other non-null object matches when its ToString text equals the current caption,
            // so the string "Yes" equals an instance whose caption is "Yes"; null never matches.
            return obj != null && m_Caption.Equals(obj.ToString());
        }
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        public string ToString(bool val)
        {
            switch (val)
            { 
                case false:
                    return m_FalseCap;
                case true:
                    return m_TrueCap;
            }
            return "";
        }
        /// <summary>
        /// Returns the true or false caption for a boxed bool; any other input, including null,
        /// gives an empty string.
        /// </summary>
        public string GetText(object val)
        {
            if (val is bool)
            { 
                return (bool)val ? m_TrueCap : m_FalseCap ;
            }
            return "";
        }
        public object GetCurrentValue()
        { 
            return Value;
        }
        public ulong ToUInt64(IFormatProvider provider)
        {
            return 0;
        }
        public override string ToString()
        {
            return m_Caption;
        }

        public sbyte ToSByte(IFormatProvider provider)
        {
            return 0;
        }

        public double ToDouble(IFormatProvider provider)
        {
            return 0;
        }

        public DateTime ToDateTime(IFormatProvider provider)
        {
            return DateTime.MinValue;
        }

        public float ToSingle(IFormatProvider provider)
        {
            return 0;
        }

        public bool ToBoolean(IFormatProvider provider)
        {
            return this.Value;
        }

        public int ToInt32(IFormatProvider provider)
        {
            return Value ? 1 : 0;
        }

        public ushort ToUInt16(IFormatProvider provider)
        {
            return 0;
        }

        public short ToInt16(IFormatProvider provider)
        {
            return 0;
        }

        /// <summary>
        /// Explicit IConvertible implementation that returns the same caption as ToString() and
        /// ignores the provider.
        /// </summary>
        string IConvertible.ToString(IFormatProvider provider)
        {
            return m_Caption;
        }

        public byte ToByte(IFormatProvider provider)
        {
            return 0;
        }

        public char ToChar(IFormatProvider provider)
        {
            return char.MinValue;
        }

        public long ToInt64(IFormatProvider provider)
        {
            return 0;
        }

        public TypeCode GetTypeCode()
        {
            return TypeCode.Empty;
        }

        public decimal ToDecimal(IFormatProvider provider)
        {
            return 0;
        }

        public object ToType(Type conversionType, IFormatProvider provider)
        {
            return null;
        }

        public bool Value
        {
            get
            {
                return m_Value;
            }
            set
            {
                m_Value = value;
                m_Caption=ToString(m_Value);
            }
        }

        public uint ToUInt32(IFormatProvider provider)
        {
            return 0;
        }
    }
}
