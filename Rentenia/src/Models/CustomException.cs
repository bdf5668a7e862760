/*
 * Exception types that carry the server or login response, or an error number, so callers can
 * inspect the failed request after catching. Each passes a fixed message to the base Exception;
 * only the attached payload differs between instances.
 */
using System;
using Rentenia.Models.Data;

namespace Rentenia.Models;

public class ResultNotReadyException : Exception
{
    public ResultNotReadyException(ServerResponseJson response) : base("Result not ready")
    {
        ServerResponseJson = response;
    }

    public ServerResponseJson ServerResponseJson { get; }
}

public class ServerErrorException : Exception
{
    public ServerResponseJson ServerResponseJson { get; }
}

public class SelectReportModuleFailedException : Exception
{
    /// <summary>
    /// The message text is the same for every instance; only ErrorNumber tells failures apart.
    /// </summary>
    public SelectReportModuleFailedException(int errorNumber) : base("Report name already exists")
    {
        ErrorNumber = errorNumber;
    }

    public int ErrorNumber { get; }
}

public class LoginErrorException : Exception
{
    public LoginErrorException(LoginErrorResponseJson response) : base("Login error")
    {
        ServerResponseJson = response;
    }

    public LoginErrorResponseJson ServerResponseJson { get; }
}
