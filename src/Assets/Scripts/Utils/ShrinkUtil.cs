namespace Assets.Scripts.Utils
{
    /// <summary>
    /// Watch firmware older than 2.2 shows only short document names and short contents captions.
    /// </summary>
    public static class ShrinkUtil
    {
        public const int OldFirmwareFileNameLength = 8;
        public const int OldFirmwareContentCaptionLength = 20;

        private const string ContentSection = "[Content]";

        public static string ShrinkFileName(string fileName)
        {
            if (fileName.Length <= OldFirmwareFileNameLength)
                return fileName;
            return fileName.Substring(0, OldFirmwareFileNameLength);
        }

        /// <summary>
        /// The "caption;position" lines after "[Content]", up to the next "[...]" section, get
        /// their captions cut; every other line stays as it is.
        /// </summary>
        public static string[] ShrinkContentEntries(string[] lines)
        {
            var result = new string[lines.Length];
            bool inContent = false;
            for (int i = 0; i < lines.Length; i++)
            {
                string line = lines[i];
                if (line.StartsWith("["))
                {
                    inContent = line.Trim() == ContentSection;
                }
                else if (inContent)
                {
                    int separatorIndex = line.LastIndexOf(';');
                    if (separatorIndex > OldFirmwareContentCaptionLength)
                    {
                        line = line.Substring(0, OldFirmwareContentCaptionLength) + line.Substring(separatorIndex);
                    }
                }

                result[i] = line;
            }

            return result;
        }
    }
}
