/*
 * Editions numbered 0 to 5 in declaration order, with None as 0.
 */
namespace SyviZa.ViewModel {
    public enum Edition {  // Bit positions
        None,
        Converter,
        ConverterLight,
        Investigator,
        InvestigatorLight,
        Enterprise
    }
}
