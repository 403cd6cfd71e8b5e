using System;
using System.Data;

namespace Mimerex.API.Context;

/// <summary>
/// Hands the API the connection and transaction it works in
/// </summary>
public interface IDbConnectionProvider
{
    IDbConnection GetDbConnection();
    IDbTransaction GetDbTransaction();
    void RegisterAfterCommitAction(Action commitAction);
    void ReleaseConnection(IDbConnection connection);
    void TransactionCreated(IDbTransaction transaction);
    void TransactionEnded();
}
