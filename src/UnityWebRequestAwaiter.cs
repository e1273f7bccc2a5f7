using System;
using System.Runtime.CompilerServices;
using UnityEngine;

/// <summary>
/// Lets a request's operation be awaited: the code after the await runs when the operation
/// completes, on the main thread where Unity completes it.
/// </summary>
public class UnityWebRequestAwaiter : INotifyCompletion
{
    private readonly AsyncOperation operation;
    private Action continuation;

    public UnityWebRequestAwaiter(AsyncOperation operation)
    {
        this.operation = operation;
        operation.completed += OnCompleted;
    }

    public bool IsCompleted { get { return operation.isDone; } }

    public void GetResult()
    {
    }

    public void OnCompleted(Action continuation)
    {
        this.continuation = continuation;
    }

    private void OnCompleted(AsyncOperation op)
    {
        continuation?.Invoke();
    }
}

public static class ExtensionMethods
{
    public static UnityWebRequestAwaiter GetAwaiter(this AsyncOperation operation)
    {
        return new UnityWebRequestAwaiter(operation);
    }
}
