using System;
using System.Runtime.Serialization;

namespace lanvaria.HAL
{
	/// <summary>
	/// Класс исключения средств речи
	/// </summary>
	[Serializable()]
	public class HALException : System.Exception
	{
		#region Свойства
		private Result m_Code;
		/// <summary>
		/// Код ошибки средств речи
		/// </summary>
		public Result Code
		{
			get
			{
				return m_Code;
			}
		}

		private System.UIntPtr m_Host;
		/// <summary>
		/// Номер хоста генерировавшего исключение
		/// </summary>
		public System.UIntPtr Host
		{
			get
			{
				return m_Host;
			}
		}

		private uint m_ChannelIndex;
		/// <summary>
		/// Локальный номер канала генерировавшего исключение
		/// </summary>
		public uint ChannelIndex
		{
			get
			{
				return m_ChannelIndex;
			}
		}

		private uint m_HWCode;
		/// <summary>
		/// Код ошибки локального модуля (HiQ)
		/// </summary>
		public uint ErrorCode
		{
			get
			{
				return m_HWCode;
			}
		}
		#endregion

		public HALException( System.UIntPtr host, uint channelIndex, Result code )
			: base( string.Format( "HAL error {0} (point {1}, channel {2})", code, host, channelIndex ) )
		{
			this.m_Code = code;
			this.m_Host = host;
			this.m_ChannelIndex = channelIndex;
		}

		#region Сериализация
		/// <summary>
		/// Загрузка объекта из потока
		/// </summary>
		protected HALException( SerializationInfo info, StreamingContext context )
			: base( info, context )
		{
			// Keys and types must match GetObjectData exactly, or deserialization throws.
			this.m_Code = (Result)info.GetInt32( "m_Code" );
			this.m_Host = new System.UIntPtr(info.GetUInt64("m_Host"));
			this.m_ChannelIndex = info.GetUInt32("m_ChannelIndex");
			this.m_HWCode = info.GetUInt32("m_HWCode");
		}

		/// <summary>
		/// Сохраняем объект в поток для сериализации
		/// </summary>
		public override void GetObjectData( SerializationInfo info, StreamingContext context )
		{
			// The base call must come first so the standard exception fields are written alongside
			// these four; the constructor above reads them back under the same key names.
			base.GetObjectData( info, context );
			info.AddValue("m_Code", (int)this.m_Code);
			// UIntPtr is widened to UInt64 so the stored value does not depend on 32- or 64-bit
			// process width.
			info.AddValue("m_Host", ((System.UIntPtr)this.m_Host).ToUInt64());
			info.AddValue("m_ChannelIndex", this.m_ChannelIndex);
			info.AddValue("m_HWCode", this.m_HWCode);
		}
		#endregion
	}
}
