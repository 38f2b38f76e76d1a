/*
 * Runs downloads as coroutines on a singleton MonoBehaviour: WWW fetches handed to a callback,
 * HTTP GETs saved to a file under persistentDataPath and reported as DownloadStatus, and
 * AssetBundle fetches. Each request is recorded in a shared field while in flight so GetProcess
 * can report progress. On completion a request clears that field only if it is still the recorded
 * one, so a newer download started meanwhile keeps its entry. WWW progress is checked before
 * UnityWebRequest progress.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using XLua;

namespace MelmeLix
{
    /// <summary>
    /// Reported to BackgroupDownload callbacks: Failed on a network error or a non-200 response,
    /// Done after the file has been written.
    /// </summary>
    public enum DownloadStatus
    {
        Failed = -1,
        Done = 1
    }


    [LuaCallCSharp]
    [Hotfix]
    public class WWWManager : MonoBehaviour
    {

        private static WWWManager _instance;

        public static WWWManager Instance
        {
            get
            {
                return GameUtility.GetInstance<WWWManager>(ref _instance, "_WWWManager", true);
            }
        }



        private UnityWebRequest webRequest;

        private WWW wwwDownload;

        /// <summary>
        /// 加载二进制，
        /// </summary>
        /// <param name="url"></param>
        /// <param name="done"></param>
        /// <param name="delay"></param>
        public void Download(string url, System.Action<WWW> done, float delay = 0f)
        {
            if (done == null)
            {
                // An empty callback is substituted so the coroutine can call done without checking
                // for null.
                done = (www) => { };
            }
            StartCoroutine(IEDownload(url, done, delay));
        }
        /// <summary>
        /// 加载协程
        /// </summary>
        /// <param name="url"></param>
        /// <param name="done"></param>
        /// <param name="delay"></param>
        /// <returns></returns>
        IEnumerator IEDownload(string url, System.Action<WWW> done, float delay)
        {
            yield return new WaitForSeconds(delay);

            // The using block disposes the WWW once done returns, so the callback must copy any
            // bytes or text it needs instead of keeping the object.
            using (WWW www = new WWW(url))
            {
                wwwDownload = www;

                yield return www;

                // Cleared only when this download is still the tracked one, leaving a later
                // download's progress reporting intact.
                if (wwwDownload == www)
                {
                    wwwDownload = null;
                }

                // An error passes null; if there is no error and the download is not done, done is
                // not called.
                if (!string.IsNullOrEmpty(www.error))
                {
                    Debug.Log(string.Format("{0}：{1}", url, www.error));

                    done(null);
                }
                else if (www.isDone)
                {
                    done(www);
                }
            }
        }


        /// <summary>
        /// 后台加载,比如：热更新文件或小于2GB的apk或aab
        /// </summary>
        /// <param name="url"></param>
        /// <param name="path"></param>
        /// <param name="done"></param>
        /// <param name="delay"></param>
        /// <returns></returns>
        public void BackgroupDownload(string url, string path, System.Action<DownloadStatus> done, float delay = 0f)
        {
            if (done == null)
            {
                done = (status) => { };
            }

            StartCoroutine(OnBackgroupDownload(url, path, done, delay));
        }
        /// <summary>
        /// 加载协程
        /// </summary>
        /// <param name="url"></param>
        /// <param name="done"></param>
        /// <param name="delay"></param>
        /// <returns></returns>
        IEnumerator OnBackgroupDownload(string url, string path, System.Action<DownloadStatus> done, float delay)
        {
            yield return new WaitForSeconds(delay);

            UnityWebRequest request = UnityWebRequest.Get(url);
            webRequest = request;

            yield return request.Send();

            if (webRequest == request)
            {
                webRequest = null;
            }

            // Any status other than 200, including other 2xx codes, counts as failure.
            if (request.isNetworkError || request.responseCode != (long)System.Net.HttpStatusCode.OK)
            {
                Debug.Log(request.error);
                Debug.Log("download url = " + url);
                Debug.Log("response code : " + request.responseCode);
                done(DownloadStatus.Failed);
            }
            else
            {
                byte[] results = request.downloadHandler.data;

                // The target path is relative to persistentDataPath, for example "patch/a.bytes"
                // is written under that folder.
                path = GameUtility.CombineToUnityPath(Application.persistentDataPath, path);

                GameUtility.SafeWriteAllBytes(path, results);

                done(DownloadStatus.Done);
            }
            // The request is disposed on both branches, after the callback has run.
            request.Dispose();
        }

        /// <summary>
        /// 加载assetbundle
        /// </summary>
        /// <param name="url"></param>
        /// <param name="done"></param>
        public void GetAssetBundle(string url, System.Action<AssetBundle> done)
        {
            StartCoroutine(OnLoadAssetBundle(url, done));
        }
        /// <summary>
        /// 加载协程
        /// </summary>
        /// <param name="url"></param>
        /// <param name="done"></param>
        /// <returns></returns>
        IEnumerator OnLoadAssetBundle(string url, System.Action<AssetBundle> done)
        {
            // A CRC of 0 means the downloaded bundle's checksum is not verified.
            UnityWebRequest request = UnityWebRequestAssetBundle.GetAssetBundle(url, 0);
            webRequest = request;

            yield return request.Send();

            if (webRequest == request)
            {
                webRequest = null;
            }

            // Unlike the background download, failures here pass null without logging.
            if (request.isNetworkError || request.responseCode != 200)
            {
                done(null);
            }
            else
            {
                // The bundle stays loaded after the request is disposed; whoever receives it is
                // responsible for unloading it.
                AssetBundle bundle = DownloadHandlerAssetBundle.GetContent(request);

                done(bundle);
            }
            request.Dispose();
        }

        /// <summary>
        /// 是否下载进度
        /// </summary>
        /// <returns></returns>
        public float GetProcess()
        {
            // Progress runs from 0 to 1; with nothing in flight the method returns 0.
            if (wwwDownload != null)
            {
                return wwwDownload.progress;
            }

            if (webRequest != null)
            {
                return webRequest.downloadProgress;
            }

            return 0.0f;
        }
    }
}
