/*
 * Enumerations for the SMPP protocol: PDU command ids, command status codes, the optional TLV
 * names each operation accepts, and session, PDU and timer states. A second namespace adds states
 * for the binary packet read loop and the send thread mode. It also holds a factory interface that
 * builds a handler from a hash code and a remote endpoint, and a handler interface that takes a
 * CBinaryTcpConnection to register. Most enums take implicit declaration-order values, so
 * reordering their members renumbers them.
 */
using System.Net;
using System.Net.Sockets;

using lanvaria.Tcp.SMPP;

namespace lanvaria.Tcp.SMPP
{
    /// <summary>
    /// Optional TLV names allowed in a broadcast_sm request; the values are implicit ordinals 0 to
    /// 21, not the TLV tag codes sent on the wire.
    /// </summary>
    public enum EBrdcReqTlv
    {
        alert_on_msg_delivery,
        broadcast_channel_indicator,
        broadcst_content_type_info,
        broadcast_message_class,
        broadcast_service_group,
        callback_num,
        callback_num_atag,
        callback_num_pres_ind,
        dest_addr_subunit,
        dest_subaddress,
        dest_port,
        display_time,
        language_indicator,
        message_payload,
        ms_validity,
        payload_type,
        privacy_indicator,
        sms_signal,
        source_addr_subunit,
        source_port,
        source_subaddress,
        user_message_reference
    }

    /// <summary>
    /// TLVs that may come back in broadcast_sm_resp, numbered 0 and 1 by declaration order.
    /// </summary>
    public enum EBrdcRespTlv
    {
        broadcast_error_status,
        failed_broadcast_area_identifier
    }

    /// <summary>
    /// TLVs for a cancel_broadcast_sm request.
    /// </summary>
    public enum ECnlBrdcReqTlv
    {
        broadcast_content_type,
        user_message_reference
    }

    /// <summary>
    /// Values are written out explicitly, so an integer cast to this type keeps its meaning even if
    /// members are reordered.
    /// </summary>
    public enum EDelvMessageType
    {
        Normal = 0,
        MCDeliveryReceipt = 1,
        IntermediateNotification = 2,
        SMEUserManualAcknowledgement = 3,
        SmeDeliveryAcknowledgement = 4,
        ConversationAbort = 5,
        MCMCHandoverMessage = 6
    }

    /// <summary>
    /// Optional TLV names for a deliver_sm request, again as ordinals rather than tag codes.
    /// </summary>
    public enum EDelvReqTlv
    {
        callback_num,
        callback_num_atag,
        callback_num_pres_ind,
        dest_addr_np_country,
        dest_addr_np_information,
        dest_addr_np_resolution,
        dest_addr_subunit,
        dest_network_id,
        dest_node_id,
        dest_subaddress,
        dest_port,
        dpf_result,
        its_reply_type,
        its_session_info,
        language_indeicator,
        message_payload,
        message_state,
        network_error_code,
        payload_type,
        privacy_indicator,
        receipted_message_id,
        sar_msg_ref_num,
        sar_segment_seqnum,
        sar_total_segments,
        source_addr_subunit,
        source_network_id,
        source_node_id,
        source_port,
        source_subaddress,
        user_message_reference,
        user_response_code,
        ussd_service_op
    }

    /// <summary>
    /// TLVs that a deliver_sm_resp may carry.
    /// </summary>
    public enum EDelvRespTlv
    {
        additional_status_info_text,
        delivery_failure_reason,
        network_error_code
    }

    /// <summary>
    /// SMPP command_status values with explicit hex codes; ESME_rOk (0) is success. The codes are
    /// sparse: for example 0x00000009 and 0x00000010 have no member, so casting such a status
    /// yields a value with no name.
    /// </summary>
    public enum EFailure
    {
        ESME_rOk = 0x00000000,
        ESME_rInvMsgLen = 0x00000001,
        ESME_rInvCmdLen = 0x00000002,
        ESME_rInvCmdId = 0x00000003,
        ESME_rInvBndSts = 0x00000004,
        ESME_rAlyBnd = 0x00000005,
        ESME_rInvPrtFlg = 0x00000006,
        ESME_rInvRegDlvFlg = 0x00000007,
        ESME_rSysErr = 0x00000008,
        ESME_rInvSrcAdr = 0x0000000A,
        ESME_rInvDstAdr = 0x0000000B,
        ESME_rInvMsgId = 0x0000000C,
        ESME_rBindFail = 0x0000000D,
        ESME_rInvPaswd = 0x0000000E,
        ESME_rInvSysId = 0x0000000F,
        ESME_rCancelFail = 0x00000011,
        ESME_rReplaceFail = 0x00000013,
        ESME_rMsgQFul = 0x00000014,
        ESME_rInvSerTyp = 0x00000015,
        ESME_rInvNumDests = 0x00000033,
        ESME_rInvdLName = 0x00000034,
        ESME_rInvDestFlag = 0x00000040,
        ESME_rInvSubRep = 0x00000042,
        ESME_rInvEsmClass = 0x00000043,
        ESME_rCntSubDL = 0x00000044,
        ESME_rSubmitFail = 0x00000045,
        ESME_rInvSrcTON = 0x00000048,
        ESME_rInvScrNPI = 0x00000049,
        ESME_rInvDstTON = 0x00000050,
        ESME_rInvDstNPI = 0x00000051,
        ESME_rInvSysTyp = 0x00000053,
        ESME_rInvRepFlag = 0x00000054,
        ESME_rInvNumMsgs = 0x00000055,
        ESME_rThrottled = 0x00000058,
        ESME_rInvSched = 0x00000061,
        ESME_rInvExpiry = 0x00000062,
        ESME_rInvDftMsgId = 0x00000063,
        ESME_RX_T_Appn = 0x00000064,
        ESME_RX_P_Appn = 0x00000065,
        ESME_RX_R_Appn = 0x00000066,
        ESME_rQueryFail = 0x00000067,
        ESME_rInvTlvStream = 0x000000C0,
        ESME_rTlvNotAllwd = 0x000000C1,
        ESME_rInvTlvLen = 0x000000C2,
        ESME_rMissingTlv = 0x000000C3,
        ESME_rInvTlvVal = 0x000000C4,
        ESME_rDeliveryFailure = 0x000000FE,
        ESME_rUnknownErr = 0x000000FF,
        ESME_rSerTypUnauth = 0x00000100,
        ESME_rProhibited = 0x00000101,
        ESME_rSerTypUnavail = 0x00000102,
        ESME_rSerTypDenied = 0x00000103,
        ESME_rInvDCS = 0x00000104,
        ESME_rInvSrcAddrSubunit = 0x00000105,
        ESME_rInvDstAddrSubunit = 0x00000106,
        ESME_rInvBcastFreqInt = 0x00000107,
        ESME_rInvBcastAliasName = 0x00000108,
        ESME_rInvBcastAreaFmt = 0x00000109,
        ESME_rInvNumBcastAreas = 0x0000010A,
        ESME_rInvBcastCntType = 0x0000010B,
        ESME_rInvBcastMsgClass = 0x0000010C,
        ESME_rBcastFail = 0x0000010D,
        ESME_rBcastQueryFail = 0x0000010E,
        ESME_rBcastCancelFail = 0x0000010F,
        ESME_rInvBcastRep = 0x00000110,
        ESME_rInvBcastSrvGrp = 0x00000111,
        ESME_rInvBcastChainInd = 0x00000112
    }

    /// <summary>
    /// SMPP command_id values, typed uint because the response ids reach 0x80000000 and above, past
    /// int.MaxValue. Each response id is its request id with the top bit set: submit_sm 0x00000004
    /// gives submit_sm_resp 0x80000004. generic_nack is that bit alone.
    /// </summary>
    public enum EPduType : uint
    {
        bind_receiver = 0x00000001,
        bind_receiver_resp = 0x80000001,
        bind_transmitter = 0x00000002,
        bind_transmitter_resp = 0x80000002,
        bind_transceiver = 0x00000009,
        bind_transceiver_resp = 0x80000009,
        /// <summary>
        /// outbind and alert_notification are the only requests here with no matching _resp member.
        /// </summary>
        outbind = 0x0000000B,
        unbind = 0x00000006,
        unbind_resp = 0x80000006,
        enquire_link = 0x00000015,
        enquire_link_resp = 0x80000015,
        alert_notification = 0x00000102,
        generic_nack = 0x80000000,
        data_sm = 0x00000103,
        data_sm_resp = 0x80000103,
        submit_sm = 0x00000004,
        submit_sm_resp = 0x80000004,
        submit_multi = 0x00000021,
        submit_multi_resp = 0x80000021,
        deliver_sm = 0x00000005,
        deliver_sm_resp = 0x80000005,
        broadcast_sm = 0x00000111,
        broadcast_sm_resp = 0x80000111,
        cancel_sm = 0x00000008,
        cancel_sm_resp = 0x80000008,
        query_sm = 0x00000003,
        query_sm_resp = 0x80000003,
        replace_sm = 0x00000007,
        replace_sm_resp = 0x80000007,
        query_broadcast_sm = 0x00000112,
        query_broadcast_sm_resp = 0x80000112,
        cancel_broadcast_sm = 0x00000113,
        cancel_broadcast_sm_resp = 0x80000113
    }

    /// <summary>
    /// The explicit zero gives the single member the same value as default(EQryBrdcReqTlv).
    /// </summary>
    public enum EQryBrdcReqTlv
    {
        user_message_reference = 0
    }

    public enum EQryBrdcRespTlv
    {
        broadcast_end_time = 0,
        user_message_reference = 1
    }

    public enum EReplRespTlv
    {
        message_payload = 0
    }

    /// <summary>
    /// Numbering starts at 1, and Transceiver (3) is numerically Transmitter (1) | Receiver (2);
    /// default(ESessionType) is 0, which has no name.
    /// </summary>
    public enum ESessionType
    {
        Transmitter = 1,
        Receiver = 2,
        Transceiver = 3
    }

    /// <summary>
    /// Classifies PDU body parameters by encoding kind, with values 0 to 5 in declaration order.
    /// </summary>
    public enum ESmppParamType
    {
        pInt1,
        pInt2,
        pInt4,
        pCString,
        pString,
        pTlv
    }

    /// <summary>
    /// None to Expired take 0 to 3. The next group is pinned to start at 11, so those values stay
    /// fixed however many members are added above it.
    /// </summary>
    public enum ESmppPduState
    {
        None,
        Requested,
        Responsed,
        Expired,

        // оба направления
        Received = 11,
        /// <summary>
        /// Handled and Malformed follow implicitly as 12 and 13.
        /// </summary>
        Handled,
        Malformed
    }

    /// <summary>
    /// None to Closed are 0 to 5, and Reserved is pinned at 100, apart from the ordinary states.
    /// </summary>
    public enum ESmppSessionState
    {
        None,
        Opened,
        Outbound,
        Binded,
        Unbound,
        Closed,
        Reserved = 100
    }

    /// <summary>
    /// Starting at 1 leaves 0, the default value, without a named timer; EnquireLink is 2,
    /// Inactivity 3, Response 4.
    /// </summary>
    public enum ESmppTimerType
    {
        SessionInit = 1, // outgoing bind, initialized at session creation 
        EnquireLink, // in both directions
        Inactivity, // incoming connections only, enquire_link absence duration
        Response // request-response roundtrip time, awaiting for response packet
    }

    public enum ESubmMessageMode
    {
        Default = 0, // same as StoreAndForward
        StoreAndForward = 1,
        Datagram = 2,
        Transaction = 3
    }

    /// <summary>
    /// Optional TLV names for a submit_sm request, as ordinals 0 to 43.
    /// </summary>
    public enum ESubmReqTlv
    {
        alert_on_msg_delivery,
        billing_identification,
        callback_num,
        callback_num_atag,
        callback_num_pres_ind,
        dest_addr_np_country,
        dest_addr_np_information,
        dest_addr_np_resolution,
        dest_addr_subunit,
        dest_bearer_type,
        dest_network_id,
        dest_network_type,
        dest_node_id,
        dest_subaddress,
        dest_telematics_id,
        dest_port,
        display_time,
        its_reply_type,
        its_session_info,
        language_indicator,
        message_payload,
        more_messages_to_send,
        ms_msg_wait_facilities,
        ms_validity,
        number_of_messages,
        payload_type,
        privacy_indicator,
        qos_time_to_live,
        sar_msg_ref_num,
        sar_setment_seqnum,
        sar_total_segments,
        set_dpf,
        sms_signal,
        source_addr_subunit,
        sorce_bearer_type,
        source_network_id,
        source_network_type,
        source_node_id,
        source_port,
        source_subaddress,
        source_telematics_id,
        user_message_reference,
        user_response_code,
        ussd_service_op
    }

    /// <summary>
    /// TLVs a submit_sm_resp may return.
    /// </summary>
    public enum ESubmRespTlv
    {
        additional_status_info_text,
        delivery_failure_reason,
        dpf_result,
        network_error_code
    }

    /// <summary>
    /// Type-of-number values from Unknown 0 to Abbreviated 6, implicit in declaration order.
    /// </summary>
    public enum ETon
    {
        Unknown,
        International,
        National,
        NetworkSpecific,
        SubscriberNumber,
        Alphanumeric,
        Abbreviated
    }
}

namespace lanvaria.Tcp.Binary
{
    /// <summary>
    /// Progress states while a binary packet is received, from NoHeader (0) to Ready (3).
    /// </summary>
    public enum EPacketReceiveMode
    {
        NoHeader,
        WrongHeader,
        NoContent,
        Ready
    }

    /// <summary>
    /// Outcome of one read step; None is 0 and therefore the default.
    /// </summary>
    public enum EReadResult
    {
        None,
        Break,
        Continue,
        Return
    }

    /// <summary>
    /// Which thread performs a synchronous send: the reader, an async path, or a writer thread.
    /// </summary>
    public enum ESendSyncThreadMode
    {
        Reader,
        Async,
        WriterThread
    }

    /// <summary>
    /// Creates a handler for a connection, given a hash code and the remote endpoint.
    /// </summary>
    public interface ITcpConnectionFabrique
    {
        /// <returns>resulted handler</returns>
        ITcpConnectionHandler CreateObject(int hashcode, IPEndPoint ep);
    }

    /// <summary>
    /// Receives the CBinaryTcpConnection it is to manage.
    /// </summary>
    public interface ITcpConnectionHandler
    {
        void RegisterConnection(CBinaryTcpConnection conn);
    }
}
