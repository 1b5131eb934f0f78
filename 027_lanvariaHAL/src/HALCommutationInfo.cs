namespace lanvaria.HAL
{
    /// <summary>
    /// A single switching link between two channels; Hash identifies the link.
    /// </summary>
    class HALCommutationInfo
    {
        internal int Hash = 0;
        internal HALChannelId ChannelSrc;
        internal HALChannelId ChannelDst;
        internal bool Duplex = false; //если false то передаём только направленно
                                      //c канала - откуда был генерирован запрос
                                      //на любой другой
    }
}
