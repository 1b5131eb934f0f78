namespace lanvaria.Objects
{
    public enum EPermissionType
    {
        /// <summary>
        /// The number in each name matches its position plus 1, so new permissions belong at the
        /// end with the next number.
        /// </summary>
        pt01UserToListenRecs,
        pt02ExtLineToRingOut,
        pt03UserToInviteToConf,
        pt04UserToInterceptRing,
        /// <summary>
        /// v.4.1.0
        /// </summary>
        pt05UserToForceCommutation,
        /// <summary>
        /// v.4.1.1
        /// </summary>
        pt06UserToSetControlPoint,
        /// <summary>
        /// v.4.1.2
        /// </summary>
        pt07UserCantRingDirectly,
    }
}
