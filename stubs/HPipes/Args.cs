// Stand-in for the H.Pipes library (not served): event arguments of pipe clients, servers and connections.
namespace H.Pipes.Args
{
    public class ConnectionEventArgs<T> : EventArgs
    {
        public ConnectionEventArgs(PipeConnection<T> connection) => Connection = connection;
        public PipeConnection<T> Connection { get; }
    }

    public class ConnectionMessageEventArgs<T> : ConnectionEventArgs<T>
    {
        public ConnectionMessageEventArgs(PipeConnection<T> connection, T message) : base(connection) => Message = message;
        public T Message { get; }
    }

    public class ExceptionEventArgs : EventArgs
    {
        public ExceptionEventArgs(Exception exception) => Exception = exception;
        public Exception Exception { get; }
    }
}
