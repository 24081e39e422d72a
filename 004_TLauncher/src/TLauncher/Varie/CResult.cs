namespace TLauncher.varie
{
    /// <summary>One error of a failed result.</summary>
    public class CError
    {
        public string Code { get; }
        public string Message { get; }

        public CError(string message, string code = "") { Message = message; Code = code; }

        public override string ToString() => string.IsNullOrEmpty(Code) ? Message : $"{Code}: {Message}";
    }

    /// <summary>Outcome of an operation: success, or failure with a message and its errors.</summary>
    public abstract class CResult
    {
        public bool Success { get; protected set; }
        public bool IsSuccess => Success;
        public bool Failure => !Success;
        public string Messaggio { get; protected set; } = "";

        public virtual string GetMessage() => Messaggio;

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
        public string Message => Messaggio;

        public CErrorResult(string messaggio, IReadOnlyCollection<CError> errori = null)
        {
            Messaggio = messaggio ?? "";
            Errors = errori ?? new List<CError> { new CError(Messaggio) };
        }
    }

    public class CErrorResult<T> : CResult<T>, IErrorResult
    {
        public IReadOnlyCollection<CError> Errors { get; }
        public string Message => Messaggio;

        public CErrorResult(string messaggio, IReadOnlyCollection<CError> errori = null)
        {
            Messaggio = messaggio ?? "";
            Errors = errori ?? new List<CError> { new CError(Messaggio) };
        }
    }
}
