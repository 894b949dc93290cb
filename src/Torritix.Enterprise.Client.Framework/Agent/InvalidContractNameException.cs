/*
 * Plain exception with the three usual constructors and no extra data. It is excluded from code
 * coverage.
 */
namespace Torritix.Enterprise.Client.Framework.Agent
{
[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage()]
public class InvalidContractNameException : System.Exception
{
public InvalidContractNameException() {}
public InvalidContractNameException(string message) : base(message) {}
public InvalidContractNameException(string message, System.Exception innerException) : base(message, innerException) {}
}
}
