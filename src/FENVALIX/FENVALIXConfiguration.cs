namespace AlnoVio.FENVALIX
{
    /// <summary>
    /// The Instant pair is used whenever isInstant is true. FENVALIXApi is the base that endpoint
    /// paths are appended to.
    /// </summary>
    public class FENVALIXConfiguration
    {
        public string FENVALIXApi { get; set; }
        public string FENVALIXUsername { get; set; }

        public string FENVALIXPassword { get; set; }
        public string InstantFENVALIXUsername { get; set; }

        public string InstantFENVALIXPassword { get; set; }
    }
}
