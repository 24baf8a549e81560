/// <summary>
/// Holds two internal constants recording tool version numbers.
/// </summary>
class ProcessedByFody
{
    internal const string FodyVersion = "4.2.1.0";
    internal const string Costura = "3.3.3.0";
}
