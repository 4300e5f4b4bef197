namespace Roam.Font
{
    public static class Icons
    {
        public const string Back = "\ue900";
        public const string Close = "\ue901";
        /// <summary>
        /// FontAwesomeIcons also has an Items constant holding a different character, so the class
        /// name, not the constant name, decides which character is used.
        /// </summary>
        public const string Items = "\ue902";
        public const string Plus = "\ue903";
        public const string Envelope = "\ue904";
        public const string Search = "\ue905";
        public const string History = "\ue906";
        public const string Log = "\ue907";
        public const string Change = "\ue908";
        public const string Lock = "\ue909";
        public const string QR = "\ue90a";
        public const string Logout = "\ue90b";
        public const string Reload = "\ue90c";
        public const string View = "\ue90d";
        public const string Calendar = "\ue90e";
        public const string Clock = "\ue90f";
        public const string Navigator = "\ue910";
        public const string Delete = "\ue911";
        public const string SaveClose = "\ue912";
        public const string Alert = "\ue913";
        public const string Checkmark = "\ue914";
        public const string Dropdown = "\ue915";
        public const string Offline = "\ue916";
        public const string Edit = "\ue917";
        public const string Downloaded = "\ue918";
        public const string About = "\ue919";
        public const string Save = "\ue91a";
        public const string Upload = "\ue91b";
        public const string SaveAlt = "\ue91c";
        public const string Minus = "\ue91d";
        public const string Location = "\ue91e";
        public const string LocationPin = "\ue91f";
        public const string LocationAlt = "\ue920";
        public const string Comment = "\ue921";
        public const string File = "\ue922";
        public const string Image = "\ue923";
        /// <summary>
        /// FontAwesomeIcons.Camera holds a different character from this one.
        /// </summary>
        public const string Camera = "\ue924";
        public const string CheckmarkAlt = "\ue925";
        public const string More = "\ue926";
        public const string Add = "\ue927";
        public const string Open = "\ue928";
    }
}
