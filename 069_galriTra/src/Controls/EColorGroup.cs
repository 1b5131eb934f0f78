namespace galriTra.Controls
{
    /// <summary>
    /// Values index the per-group color arrays in ClientColors, so order and count must match those
    /// arrays.
    /// </summary>
    public enum EColorGroup
    {
        cgOffice,
        cgCallcenter,
        cgManagement,
        cgAdmin,
        cgCommon,

        // Names the callers also use, each the group whose main colour it names or means.
        Green = cgOffice,
        Yellow = cgCallcenter,
        Red = cgManagement,
        Gray = cgAdmin,
        Grey = cgAdmin,
        Admin = cgAdmin,
        Administrator = cgAdmin,
        Blue = cgCommon,
        Default = cgCommon,
        Common = cgCommon,
        Standard = cgCommon,
        Standart = cgCommon,
        Main = cgCommon,
        /// <summary>The web form card's (020) name: the operator's, the call centre's group.</summary>
        Operator = cgCallcenter,

        // More names the administration screens (013, 034, 044) use: numbered groups by their
        // index, the others by the colour they name, the rest the common group.
        cg0 = cgOffice,
        cg3 = cgAdmin,
        Group1 = cgOffice,
        Group4 = cgAdmin,
        GroupA = cgOffice,
        GroupD = cgAdmin,
        Office2007 = cgOffice,
        egGreenApple = cgOffice,
        Orange = cgCallcenter,
        egSunkissed = cgCallcenter,
        cgRed = cgManagement,
        Dark = cgAdmin,
        cgBlack = cgCommon,
        Light = cgCommon,
        Primary = cgCommon,
        Secondary = cgCommon,
        Smolensk = cgCommon,
        White = cgCommon,
        WhiteTheme = cgCommon,
        KB = cgCommon,
        BlueColor = cgCommon,
        Templates = cgCommon,
        Safety = cgCommon,
        NotSet = cgCommon,
        Background = cgCommon,

        // The users screens (013 Users, 047): the group each name means.
        Grape = cgManagement,
        Office2003 = cgCommon,
        Normal = cgCommon,
        TSubSection = cgCommon,
        IN = cgCommon,
        email = cgCommon,

        // The office network map (013 Workplaces).
        red = cgManagement,
        blue = cgCommon,
        gray = cgAdmin,
        System = cgAdmin,
        Modules = cgCommon,
        CPhone = cgOffice,

        // Names the script editor (018 ScriptRedactors) uses: the call-centre's colours for the
        // player and the project scripts, the common group for the rest.
        First = cgOffice,
        YellowOrange = cgCallcenter,
        Brown = cgCallcenter,
        Cancel = cgCommon,
        GridCheck = cgCommon,
        Base = cgCommon,
        Client = cgCommon,
        General = cgCommon,
        BlueGroup = cgCommon,

        // The names the client forms screen (043) gives its pages' colours.
        eBlue = cgCommon,
        eGreen = cgOffice,
        ecg1 = cgCallcenter,
        ecg3 = cgAdmin,
        ecg4 = cgCommon,
        Attention = cgManagement,
        Small = cgCommon,
        ST1_Blue = cgCommon,
        ST1_Green = cgOffice,
        ST1_BUTTONS2 = cgCommon,
        LightGreen = cgOffice
    }


}
