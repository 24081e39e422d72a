namespace TLauncher.varie
{
    /// <summary>One error of a failed result.</summary>
    public class CError
    {
        public string Code { get; }
        public string Message { get; }
        public string Details { get; }

        public CError(string message, string code = "", string details = "") { Message = message; Code = code; Details = details; }

        public override string ToString() => string.IsNullOrEmpty(Code) ? Message : $"{Code}: {Message}";
    }

    /// <summary>Outcome of an operation: success, or failure with a message and its errors.</summary>
    public abstract class CResult
    {
        public bool Success { get; protected set; }
        public bool IsSuccess => Success;
        public bool Failure => !Success;
        public string Messaggio { get; protected set; } = "";

        /// <summary>What a failure adds to its message for the caller (e.g. that a database does not exist).</summary>
        public object AdditionalData { get; set; }

        public virtual string GetMessage() => Messaggio;

        /// <summary>The errors of a failed result; none for a success.</summary>
        public IEnumerable<CError> GetErrors() => (this as IErrorResult)?.Errors ?? Enumerable.Empty<CError>();

        public override string ToString() => Success ? "OK" : GetMessage();
    }

    /// <summary>Outcome that carries a datum of type T when it succeeds.</summary>
    public abstract class CResult<T> : CResult
    {
        public T Data { get; protected set; }
    }

    public class CSuccessResult : CResult
    {
        public CSuccessResult(string messaggio = "") { Success = true; Messaggio = messaggio; }
    }

    public class CSuccessResult<T> : CResult<T>
    {
        public CSuccessResult(T data) { Success = true; Data = data; }
    }

    public class CErrorResult : CResult, IErrorResult
    {
        public IReadOnlyCollection<CError> Errors { get; }
        public string Message { get => Messaggio; set => Messaggio = value; }

        public CErrorResult(string messaggio, IReadOnlyCollection<CError> errori = null)
        {
            Messaggio = messaggio ?? "";
            Errors = errori ?? new List<CError> { new CError(Messaggio) };
        }
    }

    public class CErrorResult<T> : CResult<T>, IErrorResult
    {
        public IReadOnlyCollection<CError> Errors { get; }
        public string Message { get => Messaggio; set => Messaggio = value; }

        public CErrorResult(string messaggio, IReadOnlyCollection<CError> errori = null)
        {
            Messaggio = messaggio ?? "";
            Errors = errori ?? new List<CError> { new CError(Messaggio) };
        }
    }
}
