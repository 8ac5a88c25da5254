/*
 * Fetches update targets from a collector API and downloads files for them through NetworkManager.
 * GetUpdateVersionInfos posts the current version list and deserializes the reply as a list of the
 * same type. DownloadFile saves a file from a URL to a path and blocks until it finishes.
 */
using Newtonsoft.Json;
using System.Threading.Tasks;
using System.Net.Http;
using System.Collections.Generic;

using QuavoFen.Network;
using QuavoFen.Models;
using QuavoFen.Modules;

namespace QuavoFen.Services
{
    /// <summary>
    /// 更新サービスのクラス
    /// </summary>
    public class UpdateService
    {
        /// <summary>叩きに行くCollector base url (the setting GALROTIX_MPS_UPDATE_URL, an environment variable, points it elsewhere)</summary>
        public static readonly string BaseUrl = Environment.GetEnvironmentVariable("GALROTIX_MPS_UPDATE_URL") ?? "https://api2.collector.example/api/v2/mpsupdate";
        /// <summary>更新の情報を取るAPI</summary>
        public const string GetUpdateUrl = "/getAgentUpdateInfo2";

        /// <summary>
        /// TOMがインストールされている端末で、どのバージョンに更新するのが必要か
        /// を通信で取ってきて返却
        /// </summary>
        public async Task<List<UpdateVersionInfo>> GetUpdateVersionInfos(List<UpdateVersionInfo> updateVersionInfos)
        {
            NetworkManager networkManager = new NetworkManager();
             string res = await networkManager.doPost(
                BaseUrl + GetUpdateUrl,
                updateVersionInfos);

             // A reply that is the JSON literal null yields a null list rather than an empty one.
             return JsonConvert.DeserializeObject<List<UpdateVersionInfo>>(res);
        }

        /// <summary>
        /// 指定したURLからファイルを取ってきて指定した場所にコピー
        /// </summary>
        public void DownloadFile(string url, string copyToPath)
        {
            NetworkManager networkManager = new NetworkManager();
            // Wait blocks the calling thread and rethrows a failed download as an
            // AggregateException.
            networkManager.HttpGetLargeFile(url, copyToPath).Wait();
        }
    }
}
