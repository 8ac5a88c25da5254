// Stand-in for the SerialPort.Net package (a device layer that NuGet does not serve here): this
// machine has no serial printers, so the factory lists none.
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Device.Net;
using Microsoft.Extensions.Logging;

namespace SerialPort.Net.Windows
{
    public class WindowsSerialPortDeviceFactory : IDeviceFactory
    {
        public WindowsSerialPortDeviceFactory(ILoggerFactory loggerFactory)
        {
        }

        public Task<IEnumerable<ConnectedDeviceDefinition>> GetConnectedDeviceDefinitionsAsync(CancellationToken cancellationToken = default)
        {
            return Task.FromResult(Enumerable.Empty<ConnectedDeviceDefinition>());
        }

        public Task<IDevice> GetDeviceAsync(ConnectedDeviceDefinition connectedDeviceDefinition, CancellationToken cancellationToken = default)
        {
            return Task.FromResult<IDevice>(null);
        }
    }
}
