/*
 * Exception with the fixed message "Report name already exists" that keeps the ServerResponseJson
 * it was created from, so handlers can inspect it.
 */
using System.Windows;
using System.Windows.Controls;
using Rentenia.Models.Data;

namespace Rentenia.Models;

public class ReportNameAlreadyExistsException : Exception
{
    public ServerResponseJson ServerResponseJson { get; }
    public ReportNameAlreadyExistsException(ServerResponseJson response) : base("Report name already exists")
    {
        ServerResponseJson = response;
    }
}
