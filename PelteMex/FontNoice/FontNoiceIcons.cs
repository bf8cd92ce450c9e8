/*
 * Defines named string constants that each hold one uppercase letter, covering A through Z in
 * order with no letter used twice, so callers can use a readable name instead of a bare letter.
 */
namespace FontNoice
{
    /// <summary>
    /// The members are const, so their letters are compiled into each assembly that uses them, and
    /// changing a value only takes effect once those callers are rebuilt.
    /// </summary>
    public static class FontNoiceIcons
    {
        public const string Shutdown = "A";
        public const string TrashCan = "B";
        public const string Save = "C";
        public const string User = "D";
        public const string Insertion = "E";
        public const string Settings = "F";
        public const string NewBulle = "G";
        public const string Send = "H";
        public const string NewPage = "I";
        public const string Moon = "J";
        public const string List = "K";
        public const string Microphone = "L";
        public const string History = "M";
        public const string DictationBulle = "N";
        public const string Disconnect = "O";
        public const string Combo = "P";
        public const string Search = "Q";
        public const string DrateVelBulle = "R";
        public const string Rewind = "S";
        public const string FastForward = "T";
        public const string Play = "U";
        public const string Stop = "V";
        public const string Pause = "W";
        public const string InstructionBulle = "X";
        public const string Overwrite = "Y";
        public const string DrateVel = "Z";
    }
}
