/*
 * Plain exception with the three usual constructors and no extra data. It is excluded from code
 * coverage.
 */
namespace Torritix.Enterprise.Client.Framework.Agent
{
[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage()]
public class ContractNotFoundException : System.Exception
{
public ContractNotFoundException() {}
public ContractNotFoundException(string message) : base(message) {}
public ContractNotFoundException(string message, System.Exception innerException) : base(message, innerException) {}
}
}
