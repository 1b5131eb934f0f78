namespace lanvaria.Objects
{
    public enum ESrvReloadDirection
    {
        /// <summary>
        /// Reload targets.
        /// </summary>
        srdUsers,
        srdNumbers,
        srdMap,
        srdSettings,
        srdLines,
        srdRights,
    }
}
