/*
 * Runs a one-shot control listener on a Unix domain socket that starts or stops the given
 * background service on text commands. The constructor binds the socket. StartListener then
 * accepts a single client, hands it to HandleDevice and returns, so a caller must call
 * StartListener again for each further command. Dispose closes the listening socket, which ends a
 * pending Accept with an exception that StartListener swallows.
 */
using System;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using QuavoFen.Models;

namespace QuavoFen.Modules
{
    public class ServiceManagementTcpServer : IDisposable
    {
        private readonly Socket socket;
        private readonly GalrotixBackgroundService service;

        /// <summary>
        /// Constructor
        /// <param name="path">設定管理プロセス通信URL</param>
        /// </summary>
        public ServiceManagementTcpServer(GalrotixBackgroundService service, String path)
        {
            this.service = service;
            socket = new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.IP);
            UnixDomainSocketEndPoint ep = new UnixDomainSocketEndPoint(path);

            // An existing file at the path would make Bind fail, so a socket file left over from
            // an earlier run is removed first.
            if (System.IO.File.Exists(path))
            {
                System.IO.File.Delete(path);
            }

            socket.Bind(ep);
        }

        /// <summary>
        /// 待ち受け処理
        /// </summary>
        public async Task StartListener()
        {
            // 待ち受け
            try
            {
                // Up to 5 connections may queue, but only one is accepted per call.
                socket.Listen(5);
                try
                {
                    // 受信データがあることを確認
                    using Socket clntSocket = socket.Accept();
                    await HandleDevice(clntSocket);
                }
                catch
                {
                    // デッドロックを避ける
                    return;
                }
            }
            catch (SocketException)
            {
                // ソケット閉じられた際の例外は無効にする
            }
        }

        public void Dispose()
        {
            socket?.Dispose();
        }

        public async Task HandleDevice(Socket clientSocket)
        {
            byte[] recvBuf = new byte[256]; // 受信バッファ
            try
            {
                // 受信
                var bytesRec = clientSocket.Receive(recvBuf);
                if (bytesRec > 0)
                {
                    // A single Receive of at most 256 bytes is taken as the whole command. It is
                    // trimmed so that a trailing newline still matches "start" or "stop".
                    string result = Encoding.Default.GetString(recvBuf, 0, bytesRec).Trim();

                    switch (result)
                    {
                        case "start":
                            // The running state is checked first, so a repeated command does
                            // nothing.
                            if (!service.IsRunning)
                            {
                                await service.StartAsync(default);
                            }
                            break;
                        case "stop":
                            if (service.IsRunning)
                            {
                                await service.StopAsync(default);
                            }
                            break;
                    }

                    // "ok" is sent for any non-empty message, including unknown commands and
                    // commands that changed nothing.
                    byte[] sendBuf = Encoding.Default.GetBytes("ok");
                    clientSocket.Send(sendBuf);
                }
            }
            catch
            {
                // NOP
            }
            finally
            {
                clientSocket?.Close();
            }
        }
    }
}
