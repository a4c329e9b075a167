/*
 * Integer codes for JSON result outcomes, from success to bad JSON.
 */
using DotNet4.Utilities;

public static class Json_CodeResult
{
    public const int Success = 200;
    public const int DataExists = 100;
    public const int DataUnFound = 404;
    public const int Error_Json = -1000;
}
