// Stand-in for the Usb.Net package (a USB device layer that NuGet does not serve here). The USB
// printers are folders: each folder under the one named by the setting GALROTIX_USB_DEVICES is a
// device whose id is the folder's name, and it answers a raw HTTP request written to it
// ("GET /DevMgmt/... HTTP/1.1") with the file of that path inside the folder, as a chunked HTTP
// response read 512 bytes at a time, with an empty read before each part as from a printer still
// filling its buffer.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Device.Net;
using Microsoft.Extensions.Logging;

namespace Usb.Net
{
    public sealed class UsbDevice : IDevice
    {
        private const int ReadSize = 512;
        private readonly string _folder;
        private byte[] _pending = new byte[0];
        private bool _empty;

        public UsbDevice(string folder)
        {
            _folder = folder;
        }

        public string DeviceId => Path.GetFileName(_folder);

        public bool IsInitialized { get; private set; }

        public Task InitializeAsync(CancellationToken cancellationToken = default)
        {
            IsInitialized = Directory.Exists(_folder);
            return Task.CompletedTask;
        }

        public Task<uint> WriteAsync(byte[] data, CancellationToken cancellationToken = default)
        {
            string[] requestLine = Encoding.ASCII.GetString(data).Split("\r\n")[0].Split(' ');
            string file = Path.Combine(_folder, requestLine[1].TrimStart('/'));
            string response;
            if (requestLine[0] == "GET" && File.Exists(file))
            {
                string body = File.ReadAllText(file).TrimEnd() + "\r\n";
                response = "HTTP/1.1 200 OK\r\nContent-Type: text/xml\r\nTransfer-Encoding: chunked\r\n\r\n" +
                           Encoding.UTF8.GetByteCount(body).ToString("X") + "\r\n" + body + "\r\n0\r\n\r\n";
            }
            else
            {
                response = "HTTP/1.1 404 Not Found\r\nContent-Length: 0\r\n\r\n";
            }
            _pending = Encoding.UTF8.GetBytes(response);
            return Task.FromResult((uint)data.Length);
        }

        public Task<TransferResult> ReadAsync(CancellationToken cancellationToken = default)
        {
            _empty = !_empty;
            byte[] chunk = _empty ? new byte[0] : _pending.Take(ReadSize).ToArray();
            _pending = _pending.Skip(chunk.Length).ToArray();
            return Task.FromResult(new TransferResult(chunk, (uint)chunk.Length));
        }

        public void Close()
        {
            IsInitialized = false;
        }

        public void Dispose()
        {
            Close();
        }
    }
}

namespace Usb.Net.Windows
{
    public static class WindowsUsbDeviceFactoryExtensions
    {
        public static IDeviceFactory CreateWindowsUsbDeviceFactory(ILoggerFactory loggerFactory = null)
        {
            return new FolderUsbDeviceFactory();
        }

        private sealed class FolderUsbDeviceFactory : IDeviceFactory
        {
            private static IEnumerable<string> DeviceFolders()
            {
                string root = Environment.GetEnvironmentVariable("GALROTIX_USB_DEVICES");
                return string.IsNullOrEmpty(root) || !Directory.Exists(root) ? Enumerable.Empty<string>() : Directory.GetDirectories(root);
            }

            public Task<IEnumerable<ConnectedDeviceDefinition>> GetConnectedDeviceDefinitionsAsync(CancellationToken cancellationToken = default)
            {
                return Task.FromResult(DeviceFolders().Select(f => new ConnectedDeviceDefinition(Path.GetFileName(f))).ToList().AsEnumerable());
            }

            public Task<IDevice> GetDeviceAsync(ConnectedDeviceDefinition connectedDeviceDefinition, CancellationToken cancellationToken = default)
            {
                string folder = DeviceFolders().FirstOrDefault(f => Path.GetFileName(f) == connectedDeviceDefinition.DeviceId);
                return Task.FromResult<IDevice>(folder == null ? null : new Usb.Net.UsbDevice(folder));
            }
        }
    }
}
