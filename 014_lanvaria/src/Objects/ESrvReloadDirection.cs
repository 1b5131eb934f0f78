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
        /// <summary>The name the lines screen (013) gives the lines target.</summary>
        Lines = srdLines,
        /// <summary>The name the numbers screen (013) gives the number plan target.</summary>
        DBServer = srdNumbers,
    }
}
