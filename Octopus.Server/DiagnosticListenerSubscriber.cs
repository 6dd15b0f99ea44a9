using System.Diagnostics;
using Octopus.Diagnostics.Database;

namespace Octopus.Server;

/// <summary>
/// Subscribes part 003's listeners to the diagnostic sources they are named for.
/// </summary>
class DiagnosticListenerSubscriber : IObserver<DiagnosticListener>
{
    public void OnNext(DiagnosticListener listener)
    {
        if (listener.Name == EntityFrameworkCoreDiagnosticListener.DiagnosticListenerName)
            listener.Subscribe(new EntityFrameworkCoreDiagnosticListener());
        else if (listener.Name == SqlClientDiagnosticListener.DiagnosticListenerName)
            listener.Subscribe(new SqlClientDiagnosticListener());
    }

    public void OnCompleted()
    {
    }

    public void OnError(Exception error)
    {
    }
}
