namespace lanvaria.Tcp.SMPP
{
    /// <summary>
    /// Кодирование числового номера
    /// </summary>
    public enum ETon
    {
        /// <summary>
        /// Unknown
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// Международный
        /// </summary>
        International = 0x1,
        /// <summary>
        /// Национальный
        /// </summary>
        National = 0x2,
        /// <summary>
        /// Network specific
        /// </summary>
        NetworkSpecific = 0x3,
        /// <summary>
        /// Subscriber number
        /// </summary>
        SubscriberNumber = 0x4,
        /// <summary>
        /// Alphanumeric
        /// </summary>
        Alphanumeric = 0x5,
        /// <summary>
        /// Abbreviated
        /// </summary>
        Abbreviated = 0x6
    }
    /// <summary>
    /// Режим сообщения
    /// </summary>
    public enum ESubmMessageMode
    {
        /// <summary>
        /// Default
        /// </summary>
        Default = 0,
        /// <summary>
        /// Store and Forward
        /// </summary>
        StoreAndForward = 0x1,
        /// <summary>
        /// Datagram
        /// </summary>
        Datagram = 0x2,
        /// <summary>
        /// Transaction
        /// </summary>
        Transaction = 0x3
    }

    /// <summary>
    /// Параметры запроса
    /// </summary>
    public enum ESubmReqTlv
    {
        /// <summary>
        /// alert_on_msg_delivery
        /// </summary>
        alert_on_msg_delivery,
        /// <summary>
        /// billing_identification
        /// </summary>
        billing_identification,
        /// <summary>
        /// callback_num
        /// </summary>
        callback_num,
        /// <summary>
        /// callback_num_atag
        /// </summary>
        callback_num_atag,
        /// <summary>
        /// callback_num_pres_ind
        /// </summary>
        callback_num_pres_ind,
        /// <summary>
        /// dest_addr_np_country
        /// </summary>
        dest_addr_np_country,
        /// <summary>
        /// dest_addr_np_information
        /// </summary>
        dest_addr_np_information,
        /// <summary>
        /// dest_addr_np_resolution
        /// </summary>
        dest_addr_np_resolution,
        /// <summary>
        /// dest_addr_subunit
        /// </summary>
        dest_addr_subunit,
        /// <summary>
        /// dest_bearer_type
        /// </summary>
        dest_bearer_type,
        /// <summary>
        /// dest_network_id
        /// </summary>
        dest_network_id,
        /// <summary>
        /// dest_network_type
        /// </summary>
        dest_network_type,
        /// <summary>
        /// dest_node_id
        /// </summary>
        dest_node_id,
        /// <summary>
        /// dest_subaddress
        /// </summary>
        dest_subaddress,
        /// <summary>
        /// dest_telematics_id
        /// </summary>
        dest_telematics_id,
        /// <summary>
        /// dest_port
        /// </summary>
        dest_port,
        /// <summary>
        /// display_time
        /// </summary>
        display_time,
        /// <summary>
        /// its_reply_type
        /// </summary>
        its_reply_type,
        /// <summary>
        /// its_session_info
        /// </summary>
        its_session_info,
        /// <summary>
        /// language_indicator
        /// </summary>
        language_indicator,
        /// <summary>
        /// message_payload
        /// </summary>
        message_payload,
        /// <summary>
        /// more_messages_to_send
        /// </summary>
        more_messages_to_send,
        /// <summary>
        /// ms_msg_wait_facilities
        /// </summary>
        ms_msg_wait_facilities,
        /// <summary>
        /// ms_validity
        /// </summary>
        ms_validity,
        /// <summary>
        /// number_of_messages
        /// </summary>
        number_of_messages,
        /// <summary>
        /// payload_type
        /// </summary>
        payload_type,
        /// <summary>
        /// privacy_indicator
        /// </summary>
        privacy_indicator,
        /// <summary>
        /// qos_time_to_live
        /// </summary>
        qos_time_to_live,
        /// <summary>
        /// sar_msg_ref_num
        /// </summary>
        sar_msg_ref_num,
        /// <summary>
        /// sar_setment_seqnum
        /// </summary>
        sar_setment_seqnum,
        /// <summary>
        /// sar_total_segments
        /// </summary>
        sar_total_segments,
        /// <summary>
        /// set_dpf
        /// </summary>
        set_dpf,
        /// <summary>
        /// sms_signal
        /// </summary>
        sms_signal,
        /// <summary>
        /// source_addr_subunit
        /// </summary>
        source_addr_subunit,
        /// <summary>
        /// source_bearer_type
        /// </summary>
        sorce_bearer_type,
        /// <summary>
        /// source_network_id
        /// </summary>
        source_network_id,
        /// <summary>
        /// source_network_type
        /// </summary>
        source_network_type,
        /// <summary>
        /// source_node_id
        /// </summary>
        source_node_id,
        /// <summary>
        /// source_port
        /// </summary>
        source_port,
        /// <summary>
        /// source_subaddress
        /// </summary>
        source_subaddress,
        /// <summary>
        /// source_telematics_id
        /// </summary>
        source_telematics_id,
        /// <summary>
        /// user_message_reference
        /// </summary>
        user_message_reference,
        /// <summary>
        /// user_response_code
        /// </summary>
        user_response_code,
        /// <summary>
        /// ussd_service_op
        /// </summary>
        ussd_service_op
    }

    /// <summary>
    /// Параметры ответа
    /// </summary>
    public enum ESubmRespTlv
    {
        /// <summary>
        /// additional_status_info_text
        /// </summary>
        additional_status_info_text,
        /// <summary>
        /// delivery_failure_reason
        /// </summary>
        delivery_failure_reason,
        /// <summary>
        /// dpf_result
        /// </summary>
        dpf_result,
        /// <summary>
        /// network_error_code
        /// </summary>
        network_error_code
    }
}
