// Stand-in for the Device.Net package (a device layer that NuGet does not serve here): only the
// types and members this project calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace Device.Net
{
    public interface IDevice : IDisposable
    {
        string DeviceId { get; }

        bool IsInitialized { get; }

        Task InitializeAsync(CancellationToken cancellationToken = default);

        Task<uint> WriteAsync(byte[] data, CancellationToken cancellationToken = default);

        Task<TransferResult> ReadAsync(CancellationToken cancellationToken = default);

        void Close();
    }

    public readonly struct TransferResult
    {
        public TransferResult(byte[] data, uint bytesTransferred)
        {
            Data = data;
            BytesTransferred = bytesTransferred;
        }

        public byte[] Data { get; }

        public uint BytesTransferred { get; }
    }

    public class ConnectedDeviceDefinition
    {
        public ConnectedDeviceDefinition(string deviceId)
        {
            DeviceId = deviceId;
        }

        public string DeviceId { get; }
    }

    public interface IDeviceFactory
    {
        Task<IEnumerable<ConnectedDeviceDefinition>> GetConnectedDeviceDefinitionsAsync(CancellationToken cancellationToken = default);

        Task<IDevice> GetDeviceAsync(ConnectedDeviceDefinition connectedDeviceDefinition, CancellationToken cancellationToken = default);
    }

    public static class DeviceFactoryExtensions
    {
        /// <summary>
        /// One factory listing the devices of both; a device is opened by the factory that listed it.
        /// </summary>
        public static IDeviceFactory Aggregate(this IDeviceFactory factory, IDeviceFactory other, ILoggerFactory loggerFactory = null)
        {
            // The logger factory is ignored in this stub and nothing is logged, while the
            // library's Aggregate passes it on to its device manager for logging.
            return new AggregateDeviceFactory(new[] { factory, other });
        }

        private sealed class AggregateDeviceFactory : IDeviceFactory
        {
            private readonly IDeviceFactory[] _factories;

            public AggregateDeviceFactory(IDeviceFactory[] factories)
            {
                _factories = factories;
            }

            public async Task<IEnumerable<ConnectedDeviceDefinition>> GetConnectedDeviceDefinitionsAsync(CancellationToken cancellationToken = default)
            {
                var definitions = new List<ConnectedDeviceDefinition>();
                foreach (var factory in _factories)
                    definitions.AddRange(await factory.GetConnectedDeviceDefinitionsAsync(cancellationToken).ConfigureAwait(false));
                return definitions;
            }

            public async Task<IDevice> GetDeviceAsync(ConnectedDeviceDefinition connectedDeviceDefinition, CancellationToken cancellationToken = default)
            {
                foreach (var factory in _factories)
                {
                    var definitions = await factory.GetConnectedDeviceDefinitionsAsync(cancellationToken).ConfigureAwait(false);
                    if (definitions.Any(d => d.DeviceId == connectedDeviceDefinition.DeviceId))
                        return await factory.GetDeviceAsync(connectedDeviceDefinition, cancellationToken).ConfigureAwait(false);
                }
                return null;
            }
        }
    }
}
