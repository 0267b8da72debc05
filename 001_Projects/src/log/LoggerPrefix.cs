namespace lorvoFen.log {
    /// <summary>
    /// Prefix for nested processing logs
    /// </summary>
    public static class LoggerPrefix {
        /// <summary>
        /// start processing prefix
        /// </summary>
        public static readonly string StartPrefix = "START:";

        /// <summary>
        /// end processing prefix
        /// </summary>
        public static readonly string EndPrefix = "END  :";
    }
}
