using System;
using System.Threading.Channels;
using System.Threading.Tasks;
using Sledgemapper.Messages;
using TinyMessenger;

namespace Sledgemapper
{
    /// <summary>
    /// Runs the queued server calls one at a time, in order, in the background. A call that fails
    /// is reported as an ErrorMessage and the queue goes on.
    /// </summary>
    public class ChannelsQueue
    {
        private readonly Channel<Func<Task>> _channel = Channel.CreateUnbounded<Func<Task>>(new UnboundedChannelOptions { SingleReader = true });

        public ChannelsQueue(TinyMessengerHub messenger)
        {
            Task.Run(async () =>
            {
                await foreach (Func<Task> call in _channel.Reader.ReadAllAsync())
                {
                    try
                    {
                        await call().ConfigureAwait(false);
                    }
                    catch (Exception e)
                    {
                        messenger.Publish(new ErrorMessage(this, e.Message));
                    }
                }
            });
        }

        public void Enqueue(Func<Task> call)
        {
            _channel.Writer.TryWrite(call);
        }
    }
}
