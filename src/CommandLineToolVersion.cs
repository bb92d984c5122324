/*
 * Selects which command-line tool version applies; Unspecified, value zero, is the default.
 */
namespace MDFPatchPrint
{
    public enum CommandLineToolVersion
    {
        Unspecified,
        V1,
        V2
    }
}
