namespace lanvaria.Objects
{
    /// <summary>
    /// Тип изменения в конференции для клиента
    /// </summary>
    public enum EConferenceClientEvent
    {
        /// <summary>
        /// The values start at 1, so 0 is not a valid event.
        /// </summary>
        ConfListChanged = 1,
        ConfCompositionChanged = 2,
        ConfCompetitorStateChanged = 3,
        EntranceRequest = 4,
        StateChanged = 5,
        EntranceDenied = 6,
        EntrancePermitted = 7,
        NotifyInvite = 8,
        ConfParamsChanged = 9,
    }
}
