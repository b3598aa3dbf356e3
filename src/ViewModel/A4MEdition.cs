using System;

namespace SyviZa.ViewModel
{
    /// <summary>
    /// Represents an SyviZa product edition and trial/light
    /// </summary>
    public struct A4MEdition
    {
        /// <summary>
        /// The product edition
        /// </summary>
        public Edition Edition { get; set; }

        /// <summary>
        /// True if the edition is a trial version
        /// </summary>
        public bool IsTrial { get; set; }

        /// <summary>
        /// True if Converter Light or Investigator Light
        /// </summary>
        public bool IsLight { get; set; }

        /// <summary>
        /// Constructor for SyviZa Edition
        /// </summary>
        public A4MEdition(Edition edition = Edition.None, bool isTrial = false, bool isLight = false)
        {
            Edition = edition;
            IsTrial = isTrial;
            IsLight = isLight;
        }

        /// <summary>
        /// Determines if an edition is higher than some other edition
        /// </summary>
        /// <param name="current">Current edition</param>
        /// <param name="other">Edition to compare against</param>
        /// <returns>True if the current one is higher</returns>
        public static bool IsEditionHigher(Edition current, Edition other)
        {
            // Convert the edition values to numeric ranks for comparison
            int GetRank(Edition edition)
            {
                // Ranks define ordering: Light editions rank below full Converter, and
                // ConverterLight is below InvestigatorLight.
                return edition switch
                {
                    Edition.None => 0,
                    Edition.ConverterLight => 1,
                    Edition.InvestigatorLight => 2,
                    Edition.Converter => 3,
                    Edition.Investigator => 4,
                    Edition.Enterprise => 5,
                    _ => throw new ArgumentOutOfRangeException(nameof(edition), "Invalid edition")
                };
            }

            // Return true if the rank of the current edition is higher than the other rank
            return GetRank(current) > GetRank(other);
        }
    }
}
