/*
 * Builds and parses the meta-information SNACs of family 0x0015 and runs the sequences that use
 * them. IcqMetaInfoSnac keeps its fields in TLV 1 of the chain as a little-endian block: a
 * two-byte length, the owner number, the info type and a sequence number, then for some info types
 * a sub-type, then the payload. The request and response subclasses only fix the SNAC type and
 * give the sub-type its own enum. IcqGetDetailsSequence gathers the basic, more and notes replies
 * for one user into an IcqUserInformationSet. IcqSaveInformationSequence sends one save request
 * per filled part of such a set and waits for every matching reply.
 */
namespace lanvaria.Objects.ICQ2
{
  using System;

  public  class IcqMetaInfoSnac : TlvBasedSnac
  {
    public static ushort SnacFamily = 0x0015;

    /// <summary>
    /// Shared counter behind each new outgoing snac's InfoSequenceNumber. It rises by one per snac
    /// and returns to 0 after 65535.
    /// </summary>
    private static ushort activeSequenceNumber = 0;

    private IcqMetaInfoSnac(int ownerUin, IcqMetaInfoType infoType, ushort snacType) : base(SnacFamily, snacType)
    {
      // Locking on the type keeps the increment and the read together, so snacs built concurrently
      // each take their own incremented value.
      lock(typeof(IcqMetaInfoSnac))
      {
        if(activeSequenceNumber == ushort.MaxValue)
          activeSequenceNumber = 0 ;
        else
          activeSequenceNumber +=1;

        InfoSequenceNumber = activeSequenceNumber;
      }
      OwnerUin = ownerUin;
      InfoType = infoType;
    }

    public IcqMetaInfoSnac(int ownerUin, IcqMetaInfoType infoType, IByteConvertible infoData, ushort snacType) : this(ownerUin, infoType, snacType)
    {
      // The payload is kept as a convertible object and only turned into bytes when it is written
      // or when InfoData is read.
      this.infoDataConvertible = infoData;
    }

    public IcqMetaInfoSnac(int ownerUin, IcqMetaInfoType infoType, byte[] infoData, ushort snacType) : this(ownerUin, infoType, snacType)
    {
      InfoData = infoData;
    }

    public IcqMetaInfoSnac(byte[] data, int index, int count) : base(data, index, count)
    {
      if(!BitConverter.IsLittleEndian)
        throw new NotImplementedException("IcqMetaInfoSnac is only implemented for little endian machines!");
      
      // Chain[1] is the meta block. It needs at least 10 bytes for the length, owner number, info
      // type and sequence number at offsets 0, 2, 6 and 8; the leading length is not read back.
      byte[] chain = Chain[1];
      if(chain == null || chain.Length < 10)
        throw new ArgumentException("The meta information block is missing or too short.", "data");
			ownerUin = LEBitConverter.ToInt32 ( chain, 2 );
			infoType = (IcqMetaInfoType)LEBitConverter.ToUInt16 ( chain, 6 );
			infoSequenceNumber = LEBitConverter.ToUInt16 ( chain, 8 );
      // Only the meta request and response types carry a two-byte sub-type at offset 10, so their
      // payload starts at 12, while every other type's payload starts at 10. For example, a
      // 14-byte response block yields a 2-byte payload.
      if(infoType==IcqMetaInfoType.MetaInformationRequest
        || infoType==IcqMetaInfoType.MetaInformationResponse)
      {
        if(chain.Length < 12)
          throw new ArgumentException("The meta information block is too short.", "data");
  			infoSubType = LEBitConverter.ToUInt16 ( chain, 10 );
  			infoData = SliceArray ( chain, 12, chain.Length - 12 );
      }
      else
      {
  			infoData = SliceArray ( chain, 10, chain.Length - 10 );
      }
    }

    /// <summary>
    /// Copies length bytes from start into a new array, so InfoData does not share storage with the
    /// chain.
    /// </summary>
    private byte[] SliceArray(byte[] data, int start, int length)
    {
      byte[] returnData = new byte[length];
      System.Array.Copy (data, start, returnData, 0, length);
      return returnData;
    }
    
    public override int GetByteLength()
    {
      // TLV 1 is dropped so the base length does not count a stale block; its four-byte type and
      // length header plus GetDataLength supply its size instead.
      Chain.Remove(1);
      return base.GetByteLength() + 4 + GetDataLength();
    }

    /// <summary>
    /// Gives the size of the TLV 1 block that WriteBytes builds: 10 header bytes (12 for
    /// MetaInformationRequest) plus the payload. The payload size comes from the convertible's
    /// GetByteLength when one is set.
    /// </summary>
    private int GetDataLength()
    {
      int length = (infoDataConvertible!=null ? infoDataConvertible.GetByteLength() : infoData.Length);
      if(infoType==IcqMetaInfoType.MetaInformationRequest)
        return 12+length;
      return 10+length;
    }

    public override void WriteBytes(System.IO.Stream stream)
    {
      byte[] data = new byte[GetDataLength()];

      // The block's first field is its own length minus these two bytes. For example, a 12-byte
      // header with a 4-byte payload gives 16 - 2 = 14.
      LEBitConverter.PutBytes ( data, 0, (ushort)(data.Length-2) );
      LEBitConverter.PutBytes ( data, 2, ownerUin );
      LEBitConverter.PutBytes ( data, 6, (ushort)infoType );
      LEBitConverter.PutBytes ( data, 8, infoSequenceNumber );
      if(infoDataConvertible!=null)
      {
        // The stream wraps the block array itself, so the convertible writes its bytes straight
        // into data after the header.
        using(System.IO.MemoryStream ms = new System.IO.MemoryStream(data, true))
        {
          if(infoType==IcqMetaInfoType.MetaInformationRequest)
          {
            LEBitConverter.PutBytes ( data, 10, infoSubType );
            ms.Position = 12;
          }
          else
            ms.Position=10;
          infoDataConvertible.WriteBytes(ms);
        }
      }
      else
      {
        if(infoType==IcqMetaInfoType.MetaInformationRequest)
        {
          LEBitConverter.PutBytes ( data, 10, infoSubType );
          infoData.CopyTo(data, 12);
        }
        else
        {
          infoData.CopyTo(data, 10);
        }
      }

      // The block becomes TLV 1 before the base class writes the chain, so the written chain
      // carries the current fields.
      Chain.SetData(0x01, data);
      base.WriteBytes (stream);
    }

    public int OwnerUin
    {
      get
      {
        return ownerUin;
      }
      set
      {
        ownerUin = value;
      }
    }
    public IcqMetaInfoType InfoType
    {
      get
      {
        return infoType;
      }
      set
      {
        infoType = value;
      }
    }
    public ushort InfoSequenceNumber
    {
      get
      {
        return infoSequenceNumber;
      }
      set
      {
        infoSequenceNumber = value;
      }
    }
    public ushort InfoSubType
    {
      get
      {
        return infoSubType;
      }
      set
      {
        infoSubType = value;
      }
    }
    public byte[] InfoData
    {
      get
      {
        // A pending convertible is serialized once here and then dropped. Later reads return the
        // same cached array, and WriteBytes copies these bytes.
        if(infoDataConvertible!=null)
        {
          infoData = new byte[infoDataConvertible.GetByteLength()];
          using(System.IO.MemoryStream ms = new System.IO.MemoryStream(infoData, true))
            infoDataConvertible.WriteBytes(ms);
          infoDataConvertible=null;
        }
        return infoData;
      }
      set
      {
        if(value==null)
          throw new ArgumentNullException("infoData");
        infoData = value;
        // Setting raw bytes discards any convertible, so only one payload source applies at a
        // time.
        infoDataConvertible=null;
      }
    }

    public override string ToString()
    {
      if(infoType==IcqMetaInfoType.MetaInformationRequest
        || infoType==IcqMetaInfoType.MetaInformationResponse)
        return string.Format("[{2} RequestID = {0:x} InfoSubType = {1:x}]", RequestID, infoSubType, GetType().Name);
      else
        return string.Format("[{2} RequestID = {0:x} InfoType = {1}]", RequestID, infoType, GetType().Name);
    }

    private int ownerUin;
    private IcqMetaInfoType infoType;
    private ushort infoSequenceNumber;
    private ushort infoSubType;
    private byte[] infoData;
    private IByteConvertible infoDataConvertible;
  }

	public class IcqMetaInfoRequestSnac : IcqMetaInfoSnac
	{
    public static ushort SnacType=2;

		public IcqMetaInfoRequestSnac(int ownerUin, IcqMetaInfoType infoType, byte[] infoData) : base(ownerUin, infoType, infoData, SnacType)
		{
		}
		public IcqMetaInfoRequestSnac(int ownerUin, IcqMetaInfoType infoType, IByteConvertible infoData) : base(ownerUin, infoType, infoData, SnacType)
		{
		}

		/// <summary>
		/// The sub-type constructors fix the info type to MetaInformationRequest, the only type
		/// whose written block includes the sub-type.
		/// </summary>
		public IcqMetaInfoRequestSnac(int ownerUin, IcqMetaRequestSubType infoSubType, byte[] infoData) : this(ownerUin, IcqMetaInfoType.MetaInformationRequest, infoData)
		{
			InfoSubType = infoSubType;
		}

		public IcqMetaInfoRequestSnac(int ownerUin, IcqMetaRequestSubType infoSubType, IByteConvertible infoData) : this (ownerUin, IcqMetaInfoType.MetaInformationRequest, infoData)
		{
			InfoSubType = infoSubType;
		}


    public IcqMetaInfoRequestSnac(byte[] data, int index, int count) : base(data, index, count)
    {
    }

		public IcqMetaRequestSubType InfoSubType
		{
			get
			{
				return (IcqMetaRequestSubType)base.InfoSubType;
			}
			set
			{
				base.InfoSubType = (ushort) value;
			}
		}
	}

	public class IcqMetaInfoResponseSnac : IcqMetaInfoSnac
	{
    public static ushort SnacType=3;

		public IcqMetaInfoResponseSnac(int ownerUin, IcqMetaInfoType infoType, byte[] infoData) : base(ownerUin, infoType, infoData, SnacType)
		{
		}

		/// <summary>
		/// Sets the info type to MetaInformationResponse, the other type whose parsed block holds a
		/// sub-type.
		/// </summary>
		public IcqMetaInfoResponseSnac(int ownerUin, IcqMetaResponseSubType infoSubType, byte[] infoData) : this (ownerUin, IcqMetaInfoType.MetaInformationResponse, infoData)
		{
			InfoSubType = infoSubType;
		}

    public IcqMetaInfoResponseSnac(byte[] data, int index, int count) : base(data, index, count)
    {
    }

		public IcqMetaResponseSubType InfoSubType
		{
			get
			{
				return (IcqMetaResponseSubType)base.InfoSubType;
			}
			set
			{
				base.InfoSubType = (ushort) value;
			}
		}
	}

  public class IcqUserInformationSet
  {
    public int Uin;
    public IcqBasicUserInformation Basic;
    public IcqMoreUserInformation More;
    public string Notes;

    public IcqUserInformationSet(int uin)
    {
      this.Uin=uin;
    }

    /// <summary>
    /// Only Basic and More are checked; Notes does not affect this value.
    /// </summary>
    public bool IsEmpty
    {
      get { return Basic==null && More==null; }
    }
  }

  public class IcqGetDetailsSequence : SnacSequence
  {
    public IcqGetDetailsSequence(ISnacConnection connection) : base (connection)
    {
      // The details come in several replies, so the handler stays registered for each one.
      AllowMultipleResponses = true;
    }

    public void Start(int ownUin, int uin)
    {
      result = new IcqUserInformationSet(uin);
			// The requested number goes out as four little-endian bytes of payload.
			IcqMetaInfoRequestSnac snac = new IcqMetaInfoRequestSnac(ownUin, IcqMetaRequestSubType.GetDetailsByUin, LEBitConverter.GetBytes(uin));
      SendSnac(snac, new SnacEventHandler(OnCallback));
    }

    public IcqUserInformationSet Result
    {
      get
      {
        return result;
      }
    }

    private void OnCallback(object sender, SnacEventArgs e)
    {
      IcqMetaInfoResponseSnac ownSnac = e.Snac as IcqMetaInfoResponseSnac;
      if(ownSnac==null)
      {
        OnError(e);
        return;
      }
      byte[] data = ownSnac.InfoData;

      // Only replies whose first payload byte is 0x0A are parsed, each from index 1 onward.
      // Replies with other sub-types are skipped, and an empty payload is skipped rather than
      // indexed.
      if(data.Length > 0 && data[0]==0x0A)
        switch(ownSnac.InfoSubType)
        {
          case IcqMetaResponseSubType.UserBasicInfoReply:
            result.Basic = new IcqBasicUserInformation(data, 1, data.Length - 1);
            break;
          case IcqMetaResponseSubType.UserMoreInfoReply:
            result.More = new IcqMoreUserInformation(data, 1, data.Length - 1);
            break;
          case IcqMetaResponseSubType.UserNotesInfoReply:
            int notesIndex = 1;
            result.Notes = MirabilisTlv.ReadString(data, ref notesIndex);
            break;
        }
      // Completion waits for the reply that says no more follow, whether or not that reply was
      // parsed.
      if(!ownSnac.MoreFollowing)
        OnCompleted(e);
    }



    public void Abort()
    {
      UnregisterListener();
    }

    private IcqUserInformationSet result;
  }

  public class IcqSaveInformationSequence : SnacSequence
  {
    /// <summary>
    /// The sub-type the reply must have; any other sub-type ends the sequence with Error.
    /// </summary>
    private IcqMetaResponseSubType expectResponse;
    /// <summary>
    /// Number of child saves still outstanding in the set-saving Start.
    /// </summary>
    private int activeChildren;

    public IcqSaveInformationSequence(ISnacConnection connection) : base(connection)
    {
    }

    public void Start(int ownUin, IByteConvertible data, IcqMetaRequestSubType subType, IcqMetaResponseSubType expectResponse)
    {
      this.expectResponse=expectResponse;
      IcqMetaInfoRequestSnac snac = new IcqMetaInfoRequestSnac(ownUin, subType, data);
      SendSnac(snac, new SnacEventHandler(OnCallback));
    }

    public void Start(int ownUin, byte[] data, IcqMetaRequestSubType subType, IcqMetaResponseSubType expectResponse)
    {
      this.expectResponse=expectResponse;
      IcqMetaInfoRequestSnac snac = new IcqMetaInfoRequestSnac(ownUin, subType, data);
      SendSnac(snac, new SnacEventHandler(OnCallback));
    }

    private void OnCallback(object sender, SnacEventArgs e)
    {
      IcqMetaInfoResponseSnac ownSnac = e.Snac as IcqMetaInfoResponseSnac;
      if(ownSnac==null || ownSnac.InfoSubType!=expectResponse)
      {
        OnError(e);
        return;
      }
      byte[] data = ownSnac.InfoData;;

      // A matching reply counts as saved only when its payload starts with 0x0A; an empty or
      // different payload raises Error.
      if(data.Length > 0 && data[0]==0x0A)
      {
        OnCompleted(e);
      }
      else
        OnError(e);
    }

    public void Start(IcqUserInformationSet info)
    {
      if(info==null) throw new ArgumentNullException("info");

      // Creates one child sequence per filled part. For example, a set with Basic and Notes gives
      // two children, and Completed fires after both succeed. With no part filled, no child starts
      // and no event is raised.
      activeChildren =0;
      if(info.Basic!=null)
        activeChildren++;
      if(info.More!=null)
        activeChildren++;
      if(info.Notes!=null)
        activeChildren++;

      IcqSaveInformationSequence[] childSequences = new IcqSaveInformationSequence[activeChildren];
      for(int i=0 ; i<childSequences.Length ; i++)
      {
        childSequences[i] = new IcqSaveInformationSequence(Connection);
        childSequences[i].Completed+=new SnacEventHandler(ChildCompleted);
        childSequences[i].Error+=new EventHandler(ChildError);
      }

      int index=0;
      if(info.Basic!=null)
        childSequences[index++].Start(info.Uin, info.Basic);
      if(info.More!=null)
        childSequences[index++].Start(info.Uin, info.More);
      // Notes are sent as raw bytes from MirabilisTlv.EncodeString, with the notes save and reply
      // sub-types.
      if(info.Notes!=null)
        childSequences[index++].Start(info.Uin, MirabilisTlv.EncodeString(info.Notes), IcqMetaRequestSubType.SaveSelfNotesInfo, IcqMetaResponseSubType.SelfNotesInfoReply);
    }

    private void ChildCompleted(object sender, SnacEventArgs e)
    {
      activeChildren--;
      if(activeChildren==0)
        OnCompleted(e);
    }

    private void ChildError(object sender, EventArgs e)
    {
      // Zeroing the count means a later child completion takes it to -1, never back to 0, so
      // Completed cannot follow an Error.
      activeChildren=0;
      OnError(e);
    }

    public void Start(int ownUin, IcqBasicUserInformation information)
    {
      // Copies the basic info field by field into an IcqSaveBasicUserInformation built from the
      // nickname, first name and last name, then saves it with the basic sub-types.
      IcqSaveBasicUserInformation saveData = new IcqSaveBasicUserInformation(information.Nickname, information.FirstName, information.LastName);
      saveData.EMail = information.EMail;
      saveData.HomeCity = information.HomeCity;
      saveData.HomeState = information.HomeState;
      saveData.HomePhone = information.HomePhone;
      saveData.HomeFax = information.HomeFax;
      saveData.HomeAddress = information.HomeAddress;
      saveData.CellPhone = information.CellPhone;
      saveData.HomeZipCode = information.HomeZipCode;
      saveData.HomeCountryCode = information.HomeCountryCode;
      saveData.GmtOffset = information.GmtOffset;
      saveData.PublishPrimaryEMail = information.PublishPrimaryEMail;
      Start(ownUin, saveData);
    }

    public void Start(int ownUin, IcqSaveBasicUserInformation information)
    {
      Start(ownUin, information, IcqMetaRequestSubType.SaveSelfBasicInfo, IcqMetaResponseSubType.SelfBasicInfoReply);
    }

    public void Start(int ownUin, IcqMoreUserInformation information)
    {
      Start(ownUin, information, IcqMetaRequestSubType.SaveSelfMoreInfo, IcqMetaResponseSubType.SelfMoreInfoReply);
    }
  }
}
