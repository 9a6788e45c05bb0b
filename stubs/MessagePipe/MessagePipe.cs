// Stand-in for the MessagePipe package (not served here): in-process publish/subscribe routed by
// message type, sync and async, registered in DI as singletons per message type.
using Microsoft.Extensions.DependencyInjection;

namespace MessagePipe;

/// <summary>
/// Each handler type gets one MessageBrokerCore, which holds an array that Add replaces under a
/// lock, and publishers read a snapshot of it; the async publisher awaits its handlers one after
/// another rather than together.
/// </summary>
public interface IPublisher<TMessage>
{
    void Publish(TMessage message);
}

public interface ISubscriber<TMessage>
{
    IDisposable Subscribe(Action<TMessage> handler);
}

public interface IAsyncPublisher<TMessage>
{
    /// <summary>
    /// Fire and forget: the handlers run without the caller awaiting them.
    /// </summary>
    void Publish(TMessage message, CancellationToken cancellationToken = default);

    ValueTask PublishAsync(TMessage message, CancellationToken cancellationToken = default);
}

public interface IAsyncSubscriber<TMessage>
{
    IDisposable Subscribe(Func<TMessage, CancellationToken, ValueTask> handler);
}

/// <summary>
/// The handlers of one message type; the publisher and subscriber of that type share it.
/// </summary>
public sealed class MessageBrokerCore<THandler>
{
    private readonly object _gate = new();
    private THandler[] _handlers = [];

    public THandler[] Handlers => Volatile.Read(ref _handlers);

    public IDisposable Add(THandler handler)
    {
        lock (_gate) _handlers = [.. _handlers, handler];
        return new Subscription(() =>
        {
            lock (_gate) _handlers = _handlers.Where(h => !ReferenceEquals(h, handler)).ToArray();
        });
    }

    private sealed class Subscription(Action remove) : IDisposable
    {
        private Action? _remove = remove;

        public void Dispose() => Interlocked.Exchange(ref _remove, null)?.Invoke();
    }
}

public sealed class MessageBroker<TMessage>(MessageBrokerCore<Action<TMessage>> core) : IPublisher<TMessage>, ISubscriber<TMessage>
{
    public void Publish(TMessage message)
    {
        foreach (var handler in core.Handlers) handler(message);
    }

    public IDisposable Subscribe(Action<TMessage> handler) => core.Add(handler);
}

public sealed class AsyncMessageBroker<TMessage>(MessageBrokerCore<Func<TMessage, CancellationToken, ValueTask>> core) : IAsyncPublisher<TMessage>, IAsyncSubscriber<TMessage>
{
    public void Publish(TMessage message, CancellationToken cancellationToken = default) => _ = PublishAsync(message, cancellationToken).AsTask();

    public async ValueTask PublishAsync(TMessage message, CancellationToken cancellationToken = default)
    {
        foreach (var handler in core.Handlers) await handler(message, cancellationToken);
    }

    public IDisposable Subscribe(Func<TMessage, CancellationToken, ValueTask> handler) => core.Add(handler);
}

public static class ServiceCollectionExtensions
{
    public static IServiceCollection AddMessagePipe(this IServiceCollection services)
    {
        services.AddSingleton(typeof(MessageBrokerCore<>));
        services.AddSingleton(typeof(IPublisher<>), typeof(MessageBroker<>));
        services.AddSingleton(typeof(ISubscriber<>), typeof(MessageBroker<>));
        services.AddSingleton(typeof(IAsyncPublisher<>), typeof(AsyncMessageBroker<>));
        services.AddSingleton(typeof(IAsyncSubscriber<>), typeof(AsyncMessageBroker<>));
        return services;
    }
}
