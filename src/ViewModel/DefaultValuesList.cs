/*
 * Mutable struct of seven default setting values; default(DefaultValuesList) has all flags false
 * and both strings null.
 */
namespace SyviZa.ViewModel {
    public struct DefaultValuesList {
        public bool IncrementalProcessing;
        public TargetFileNameFormat TargetFileNameFormat;
        public bool SkipDuplicates;
        public bool SkipUnpurged;
        public bool AddMetadataToHeader;
        public string AiMaxTokens;
        public string AiMaxFileTextSize;
    }
}
