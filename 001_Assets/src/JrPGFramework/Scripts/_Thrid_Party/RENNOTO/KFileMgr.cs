/*
 * Keeps a per-name catalogue of versioned files and decides, for each file id, whether to read the
 * build-in copy, the local cache copy or a fresh download. Each named instance from GetInstance
 * loads the build-in fileIndex.json in a coroutine and then merges the cached index over it.
 * LoadRemoteFileIndexFromCDN later merges the remote index, and records for the same id are
 * combined through KFile.MergeFrom. DownLoadFile compares the remote, build-in and cache versions
 * and downloads with WWW or HTTP.Request. A background thread then writes or gunzips the bytes
 * into the cache, after which every callback queued for that id runs. fileDic and stDic are always
 * filled together and share their keys.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using HTTP;
using ValnoVia.Core;
using ValnoVia.Util;
using Ionic.Zlib;
using System.IO;
using RENNOTO;
using UnityEngine;

namespace RENNOTO
{
	public class KFileMgr
	{
		protected void CopyToCaches(KFile kf)
		{
		}
		protected void T_Copy()
		{
		}

		public const string INDEX_FILE_NAME = "fileIndex.json";

		public static string BUNDLE_SUFFIX = ".unity3d";

		public static string COMPRESS_SUFFIX = ".cz";

		/// <summary>
		/// File entries keyed by id and merged from the build-in, cache and remote indexes. Every
		/// key here also has a KFileStatus in stDic, which DownLoadFile relies on.
		/// </summary>
		private Dictionary<string, KFile> fileDic = new Dictionary<string, KFile>();

		/// <summary>
		/// Per-id download state: the loading flag and the callbacks waiting on the current
		/// download.
		/// </summary>
		private Dictionary<string, KFileStatus> stDic = new Dictionary<string, KFileStatus>();


		private string name;

		/// <summary>
		/// When true, GetFullFileName returns build-in paths and IsKFileNeedDownLoad reports that
		/// no download is needed.
		/// </summary>
		public bool DEBUG_FORCE_USE_BUILDIN = false;

		/// <summary>
		/// Raised after an existing entry has been merged with another record. It is not raised
		/// when an id is inserted for the first time.
		/// </summary>
		public System.Action<KFile, FileType> UpdateFileAction;

		/// <summary>
		/// Seconds that each attempt at fetching the remote index waits before the next attempt.
		/// File downloads use their own fixed limits.
		/// </summary>
		public int DOWNLOAD_TIMEOUT = 15;
		
		public bool remoteIndexLoaded {
			get;
			protected set;
		}


		// dynamic config

		public bool UseWWW = false;

		/// <summary>
		/// Appended to remote URLs of compressed files. The constructor sets it to .cz.
		/// </summary>
		public string RemoteFileSuffix {
			set; get;
		}

		/// <summary>
		/// When true, compressed remote files are fetched from a subfolder of RemoteDataPath named
		/// after the file's remote version.
		/// </summary>
		public bool InVersionFolder {
			get; set;
		}
		/// <summary>
		/// Base location of the remote index and files. If it is null, LoadRemoteIndex skips the
		/// request but still marks the index as loaded.
		/// </summary>
		public string RemoteDataPath {
			get; set;
		}

		protected string buildInPath {
			get; set;
		}

		protected string cachePath {
			get; set;
		}

		public string BuildInFindexIndexContent {
			get; protected set;
		}

		/// <summary>
		/// Becomes true once the build-in index read has finished, whether or not any content was
		/// found.
		/// </summary>
		public bool buildInContentLoaded {
			get; protected set;
		}
		
		
		
		protected bool androidCopied = false;

		private static string s_buildInDataPath;

		public static string BuildInDataPath {
			get { return s_buildInDataPath; }
		}

		private static string s_localCacheDataPath;
		public static string LocalCachePath {
			get { return s_localCacheDataPath; }
		}

		private static Dictionary<string, KFileMgr> _instanceDic = new Dictionary<string, KFileMgr>();

		static KFileMgr() {
			// On Android the streaming assets sit inside the package, so the path is a jar URL
			// that LoadBuildIn reads with WWW instead of File.
			s_buildInDataPath = Application.platform == RuntimePlatform.Android ? "jar:file://" + Application.dataPath + "!/assets/" : Application.streamingAssetsPath;
			s_localCacheDataPath = Application.persistentDataPath;
			// On iOS the cache goes in Library/Caches, found by going up one level from the
			// persistent data path.
			if (Application.platform == RuntimePlatform.IPhonePlayer) {
				s_localCacheDataPath = Path.Combine(s_localCacheDataPath, "../");
				s_localCacheDataPath = Directory.GetParent(s_localCacheDataPath).FullName;
				s_localCacheDataPath = Path.Combine(s_localCacheDataPath, "Library/Caches");
			}
			KDebug.Log("****************KfileMgr  BuildInPath:{0}  localCachePath:{1}", s_buildInDataPath, s_localCacheDataPath);
		}

		/// <summary>
		/// Construction starts the build-in index load right away; buildInContentLoaded tells
		/// callers when it has finished. The instance name becomes the subfolder under both the
		/// build-in root and the cache root.
		/// </summary>
		private KFileMgr(string name) {
			this.name = name;
			RemoteFileSuffix = ".cz";

			buildInPath = Path.Combine(BuildInDataPath, name);
			
			cachePath = Path.Combine(LocalCachePath, name);
		
			InVersionFolder = false;

			buildInContentLoaded = false;

			ZENLANIX.Coroutines.Run(LoadBuildIn());
		}

		
		/// <summary>
		/// Returns one instance per name, creating it on first request and keeping it in
		/// _instanceDic from then on.
		/// </summary>
		public static KFileMgr GetInstance(string instanceName = "bundle") {
			KFileMgr result = null;
			if (_instanceDic.TryGetValue(instanceName, out result)) {
				// nothing
			} else {
				result = new KFileMgr(instanceName);
				_instanceDic[instanceName] = result;
			}
			return result;
		}

		public string GetFullBuildInFileName(string id) {
			KFile kf;
			if (fileDic.TryGetValue(id, out kf))
			{
				// On Android the build-in copy is not a plain file path, so the cache path is
				// returned instead.
				if (Application.platform == RuntimePlatform.Android) {
					return GetFullCacheFileName(id);
				} 
				return Path.Combine(buildInPath, kf.name);
			}
			return null;
		}		

		public string GetFullCacheFileName(string id)
		{
			KFile kf;
			if (fileDic.TryGetValue(id, out kf))
			{
				return CombineInCache(kf.name);
			}
			return null;
		}

		/// <summary>
		/// Returns null for an empty name or for a name that resolves outside cachePath. For
		/// example, with cachePath /c/bundle, the name a/b.dat gives /c/bundle/a/b.dat, while ../x
		/// resolves to /c/x, fails the prefix check and gives null. The added trailing separator
		/// stops a sibling folder such as /c/bundle2 from passing as inside /c/bundle.
		/// </summary>
		private string CombineInCache(string fileName)
		{
			if (string.IsNullOrEmpty(fileName)) {
				return null;
			}
			string combined = Path.Combine(cachePath, fileName);
			string basePath = Path.GetFullPath(cachePath);
			if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString())) {
				basePath += Path.DirectorySeparatorChar;
			}
			if (!Path.GetFullPath(combined).StartsWith(basePath, StringComparison.Ordinal)) {
				return null;
			}
			return combined;
		}
		
		public string GetFullRemoteFileURL(string id) {
			KFile kf;
			if (fileDic.TryGetValue(id, out kf)) {
				return GetFullRemoteFileURL(kf);
			}
			return null;
		}

		/// <summary>
		/// Picks the cache copy only when IsSameVersion matches the remote and cache versions.
		/// Otherwise it falls back to the build-in path, which on Android is again the cache path.
		/// </summary>
		public string GetFullFileName(string id)
		{
			if (fileDic.ContainsKey(id)) {
				KFile kf = fileDic[id];
				if (!DEBUG_FORCE_USE_BUILDIN && KFile.IsSameVersion(kf.remote_version, kf.cache_version)) {
					return GetFullCacheFileName(id);
				}
				return GetFullBuildInFileName(id);
			} 
			return null;
		}
		
		/// <summary>
		/// When ShouldLoadFromBuildIn holds, the uncompressed build-in file is used. Otherwise the
		/// remote path is used, inside a version folder if InVersionFolder is set, with the suffix
		/// added for compressed files. For example, RemoteDataPath R, version 3, name a.unity3d,
		/// version folders on and the file compressed give R/3/a.unity3d.cz.
		/// </summary>
		public string GetFullRemoteFileURL(KFile f) {
			string path = RemoteDataPath;
			bool compressed = true;
			if (ShouldLoadFromBuildIn(f)) {
				path = buildInPath;
				compressed = false;
			}
			if (InVersionFolder && compressed) {
				path = Path.Combine(RemoteDataPath, f.remote_version);
			}
			path = Path.Combine(path, f.name);
			if (f.compressed && compressed) {
				path += RemoteFileSuffix;
			}
			return path;
		}
		
		/// <summary>
		/// If the file is missing or WWW reports an error, the content stays null, which
		/// UpdateVerWithJson ignores. Init still runs so that the cache index is loaded.
		/// </summary>
		protected IEnumerator LoadBuildIn() {
			string path = BuildIndexFilePath;
			if (Application.platform == RuntimePlatform.Android) {
					WWW www = new WWW(path);
					yield return www;
					if (string.IsNullOrEmpty(www.error)) {
						BuildInFindexIndexContent = www.text;
					}
			} else {
				if (File.Exists(path)) {
					BuildInFindexIndexContent = File.ReadAllText(path);
				}
			}
			buildInContentLoaded = true;
			Init();
			yield return null;
		}
		
		/// <summary>
		/// The build-in index goes in first, so cached records for the same ids are merged into
		/// those entries with FileType.LocalCache rather than inserted as new ones.
		/// </summary>
		protected void Init()
		{
			UpdateVerWithJson(BuildInFindexIndexContent, FileType.BuildIn);
			ReadFileVersionFromFile(CacheIndexFilePath, FileType.LocalCache);
		}

		public static void SaveFileIndex(List<KFile> list, string path)
		{
			var content = KBJsonWriter.PrettyFormat(list);
			CreateFileNeedDirectory(path);
			File.WriteAllText(path, content);
		}
		
		/// <summary>
		/// Writes every known entry, with its merged versions, to the cache index that Init reads
		/// back on the next start.
		/// </summary>
		public void SaveFileIndex() {
			var list = new List<KFile>();
			foreach (var kf in fileDic.Values) {
				list.Add(kf);
			}
			SaveFileIndex(list, CacheIndexFilePath);
		}
		
		public void DeleteFileIndex() {
				DeleteFile(CacheIndexFilePath);
		}
		
		/// <summary>
		/// Concurrent requests for one id share a single download. Each callback is queued on the
		/// id's status, only the first call starts LoadFromWeb, and DoAllCallBack later gives every
		/// queued callback the result. An unknown id calls back at once with false, and a file that
		/// needs no download calls back at once with true.
		/// </summary>
		public void DownLoadFile(string id, System.Action<string, bool> action) {
			KFile file = null;
			fileDic.TryGetValue(id, out file);
		
			if (fileDic.ContainsKey(id)) {
				file = fileDic[id];
				if (IsKFileNeedDownLoad(file)) {
					var st = stDic[id];
					st.PushCallBack(action);
					if (st.isLoading) {// multi calling
						return;
					}
					st.isLoading = true;
					ZENLANIX.Coroutines.Run(LoadFromWeb(file));
				} else {
					DoAction(action, id, true);
				}
			} else {
				KDebug.LogError("...................Id {0}  file Not Exist!", id);
				DoAction(action, id, false);
			}
		}

		/// <summary>
		/// A null string is ignored. Each parsed record is then added or merged under its id with
		/// the given source type.
		/// </summary>
		public void UpdateVerWithJson(string jsonString, FileType ft)
		{
			if (jsonString == null) return ;

			List<KFile> list = ZENLANIX.JSON.ParseObject<List<KFile>>(jsonString);

			jsonString = ZENLANIX.JSON.SerializeObject(list);


			foreach (var kf in list) {
				AddAndUpdateKFile(kf, ft);
			}

	
		}



		public void AddAndUpdateKFile(KFile[] list, FileType ft) {
			foreach (var k in list) {
				AddAndUpdateKFile(k, ft);
			}
		}

		/// <summary>
		/// A new id is stored as given, with a fresh status. A known id is merged into the existing
		/// object, so anything already holding that entry sees the update.
		/// </summary>
		public void AddAndUpdateKFile(KFile kfile, FileType ft) {
			KFile originFile;
			if (fileDic.ContainsKey(kfile.id)) {
				originFile = fileDic[kfile.id];
			} else {
				fileDic[kfile.id] = kfile;
				stDic[kfile.id] = new KFileStatus();
				return ;
			}
			originFile.MergeFrom(kfile, ft);
			if(UpdateFileAction != null)
				UpdateFileAction(originFile,ft);
		}

		public void LoadRemoteFileIndexFromCDN(System.Action cb = null)
		{
			ZENLANIX.Coroutines.Run(LoadRemoteIndex(cb));
		}
		
		/// <summary>
		/// Only on Android: when the remote version equals the build-in one but the cache version
		/// differs, the packed build-in copy is fetched through WWW from the jar path instead of
		/// the remote server.
		/// </summary>
		protected bool ShouldLoadFromBuildIn(KFile f) {
			// in some case, using buildIn directly
			if (Application.platform == RuntimePlatform.Android 
				&& KFile.IsSameVersion(f.remote_version, f.buildIn_version)
				&& KFile.IsDifferentVersion(f.remote_version, f.cache_version)
				) {
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// Tries up to three times, and each attempt checks once per frame until it is done or
		/// DOWNLOAD_TIMEOUT seconds pass. remoteIndexLoaded is set and cb runs even when every
		/// attempt fails.
		/// </summary>
		protected IEnumerator LoadRemoteIndex(System.Action cb)
		{
			if(RemoteDataPath != null) {
				string url = Path.Combine(RemoteDataPath, INDEX_FILE_NAME);
				KDebug.Log(" GET FILE INDEX:{0}", url);
				for (int i = 0; i < 3; ++i) {
					float st = Time.realtimeSinceStartup;
					WWW www = new WWW(url);
					do {
						yield return 1;
					} while (!www.isDone && Time.realtimeSinceStartup - st < DOWNLOAD_TIMEOUT);
					if (www.isDone && string.IsNullOrEmpty(www.error)) {
						string json = www.text;
						UpdateVerWithJson(json, FileType.Remote);
	
						break;
					}
				}
			}
			remoteIndexLoaded = true;
			yield return 0;
			if(cb != null)
				cb();
		}
		
		/// <summary>
		/// Downloads the file, then hands the save to the worker thread and waits up to 15 seconds.
		/// On timeout the worker is stopped and the download counts as failed. Results reach
		/// callers only through DoAllCallBack; the action parameter is not read.
		/// </summary>
		protected IEnumerator LoadFromWeb(KFile kfile, System.Action<string, bool> action = null)
		{
			string url = GetFullRemoteFileURL(kfile);

			bool error = false;
			byte[] bytes = null;

			Debug.Log("....(KFileMgr)........ Downloading ..." + url);
			kfile.fTime.downLoadTime = Time.realtimeSinceStartup;
			// WWW is needed for jar URLs on Android. Otherwise HTTP.Request fetches the bytes with
			// gzip acceptance and caching turned off.
			if (UseWWW || ShouldLoadFromBuildIn(kfile)) {
				using (WWW www = new WWW(url)) {
					yield return www;
					error = www.error != null;
					if (!error) {
						bytes = www.bytes;
					}
					www.Dispose();
				}
			} else {
				HTTP.Request r = new HTTP.Request("GET", url);
				r.acceptGzip = false;
				r.useCache = false;
				yield return r.Send();
				error = r.exception != null;
				if (!error) {
					bytes = r.response.Bytes;
				}
			}
			yield return 1;
			Debug.Log("....(KFileMgr)........ Download Complete ..." + url);
			kfile.fTime.downEndTime = Time.realtimeSinceStartup;
			if (!error) {
				var tw = new TWrite();
				tw.bytes = bytes;
				tw.file = kfile;
				var task = PushToThread(tw, SaveToDisk);
				float t = Time.realtimeSinceStartup;
				while (!task.done && Time.realtimeSinceStartup - t < 15f) {
					yield return 1;
				}
				kfile.fTime.saveToDiskTime = Time.realtimeSinceStartup;
				kfile.DebugLogTime();

				if (task.done == false) {
					error = true;
					KillThread();
					KDebug.LogError("........Decompress File Error with Id:{0}", kfile.id);
				} else {
					// tw.result is true when the save failed, so it maps directly onto the error
					// flag.
					error = tw.result;
				}
			}
			yield return 1;
			DoAllCallBack(kfile.id, !error);

		}
		
		public class TWrite {
			public byte[] bytes;
			public KFile file;
			public bool result;	
		}
		
		/// <summary>
		/// Runs on the worker thread and stores the inverse of SaveToDisk's success, matching the
		/// error flag that LoadFromWeb reads.
		/// </summary>
		protected void SaveToDisk(TWrite tw) {
			tw.result = !SaveToDisk(tw.bytes, tw.file);
		}
		
		/// <summary>
		/// Runs every queued callback for the id, then clears isLoading so that a later
		/// DownLoadFile starts a new download.
		/// </summary>
		protected void DoAllCallBack(string id, bool result) {
			if (stDic.ContainsKey(id)) {
				var st = stDic[id];
				object cb = null;
				do {
					cb = st.PopCallBack();
					if (cb == null) {
						break;
					}
					var cb_CB = cb as System.Action<string, bool>;
					DoAction(cb_CB, id, result);
				} while (cb != null);
				st.isLoading = false;
			}
		}
		
		/// <summary>
		/// Decompresses only when the file is marked compressed and has a known unzipSize that
		/// differs from the downloaded length. For example, with unzipSize 5000, 1200 received
		/// bytes are gunzipped, while 5000 received bytes are written as they are. On success the
		/// entry's cache version is set to its remote version; the index file itself is not saved
		/// here.
		/// </summary>
		protected bool SaveToDisk(byte[] src, KFile kfile)
		{
			var dest = GetFullCacheFileName(kfile.id);
			bool success = false;
			bool needDecompress = false;

			if (dest == null) {
				KDebug.LogError("...SaveToDisk invalid file name with Id:{0}", kfile.id);
				return false;
			}

			if (kfile.unzipSize > 0 && kfile.unzipSize != src.Length) {
				needDecompress = true;
			}

			// decompress to file
			if (kfile.compressed && needDecompress) {
				success = DecompressToDisk(src, dest);
			} else {
				try {
					Debug.Log("...SaveToDisk:" + dest + " bytes:" + src.Length);
					CreateFileNeedDirectory(dest);
					File.WriteAllBytes(dest, src);
					success = true;
				} catch (System.Exception e) {
					success = false;
				}
			}
			if(success) {
				kfile.UpdateCacheToRemoteVersion();
			}
			return success;
		}
		
		protected void DoAction(System.Action<string, bool> action, string str, bool b) {
			if (action != null) {
				action(str, b);
			} else {
				Debug.Log("Action NULL:" + str + "," + b);
			}
		}
		
		protected void ReadFileVersionFromFile(string file, FileType ft)
		{
			if (File.Exists(file)) {
				string content = File.ReadAllText(file);
				UpdateVerWithJson(content, ft);
			} else {
				Debug.Log("...ReadFileVersionFromFile:" + file + " not exist");
			}
		}
		
		public string CacheIndexFilePath { get { return Path.Combine(cachePath, INDEX_FILE_NAME); } }
		
		public string BuildIndexFilePath { get { return Path.Combine(buildInPath, INDEX_FILE_NAME); } }

		/// <summary>
		/// Clears cache_version when the cache file is absent, so the checks below treat the cache
		/// as outdated. Off Android, a remote version equal to the build-in one needs no download.
		/// In every other case a download is needed only when the cache version differs from the
		/// remote one.
		/// </summary>
		protected bool IsKFileNeedDownLoad(KFile f) {
			// check cache file
			string fullFilePath = GetFullCacheFileName(f.id);
			if (!File.Exists(fullFilePath)) {
				f.cache_version = string.Empty;
			}

			if (DEBUG_FORCE_USE_BUILDIN) {
				return false;
			}

			if (!KFile.IsDifferentVersion(f.remote_version, f.buildIn_version) && Application.platform != RuntimePlatform.Android) {
				return false;
			}

			if (!KFile.IsDifferentVersion(f.remote_version, f.cache_version)) {
				return false;
			}

			ZENLANIX.Debug.Log(name + "....... Need Download  {3}  remote_ver:{0}  buildIn_ver:{1} cacheVer:{2}", f.remote_version, f.buildIn_version, f.cache_version, f.name);
			return true;
		}

		public static byte[] Compress(byte[] source) {
			return null;
		}
		
		public static byte[] Decompress(byte[] source)
		{
			return null;
		}

		/// <summary>
		/// Compress the specified fsrc, fdest and compress.
		/// </summary>
		/// <param name="fsrc">Source File name.</param>
		/// <param name="fdest">Destination File name.</param>
		/// <param name="compress">If set to <c>true</c> do compress.</param>
		public static bool CompressFile(string fsrc, string fdest, bool compress = true)
		{
			// Buffers
			FileStream inputStream = null;
			FileStream outputStream = null;
			GZipStream outputGzipStream = null;
			

			int bufferSize = 4 * 1024;
			int length;
			byte[] buffer = null;
			buffer = new byte[bufferSize];
		
			try {
				// Input Stream From file			
				inputStream = new FileStream(fsrc, FileMode.Open,FileAccess.Read);			
				CreateFileNeedDirectory(fdest);
				
				// Output Stream to file
				outputStream = new FileStream(fdest, FileMode.Create,FileAccess.Write);
				
				// GZip Stream to compress or decompress
				if(compress) {
					// In compress mode the gzip stream wraps the output file; in decompress mode
					// it wraps the input file and writes plain bytes out.
					outputGzipStream = new GZipStream(outputStream,CompressionMode.Compress);
				}  else {
					outputGzipStream = new GZipStream(inputStream,CompressionMode.Decompress);
				}		
				if(!compress){
					while ((length = outputGzipStream.Read(buffer, 0, bufferSize)) != 0){
						outputStream.Write(buffer, 0, length);
					}
				}else {
					// The final zero-length read is still passed to Write before the loop breaks.
					while (true) {
						length = inputStream.Read(buffer, 0, bufferSize);
						outputGzipStream.Write(buffer, 0, length);
						if (length <= 0)
							break;
					}
				}
				
			} catch (System.Exception e){
				KDebug.Log(e.Message + "\n" + e.StackTrace);
				return false;
			} finally {
				if (inputStream != null) {
					inputStream.Close();
				}
				if (outputStream != null) {
					outputStream.Flush();
				}
				// The gzip stream is closed before the output file so that its remaining
				// compressed data is written first.
				if (outputGzipStream != null) {
					outputGzipStream.Close();
				}
				if (outputStream != null) {
					outputStream.Close();
				}
			}
			return true;
		}
		
		/// <summary>
		/// If the source is not valid gzip, the handler empties the partly written file and writes
		/// the source bytes unchanged, then returns true. It returns false when the output file
		/// could not be created.
		/// </summary>
		public static bool DecompressToDisk(byte[] source, string filePath)
		{
			FileStream outputStream = null;
			GZipStream outputGzipStream = null;
			bool success = true;
			try {
				CreateFileNeedDirectory(filePath);
			
				// Output Stream to file			
				outputStream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.Write);		
				outputGzipStream = new GZipStream(new MemoryStream(source),CompressionMode.Decompress);			
				int length;
				byte[] buffer = new byte[4*1024];
				while ((length = outputGzipStream.Read(buffer, 0, buffer.Length)) != 0) {
					outputStream.Write(buffer, 0, length);
				}	
				Debug.Log(" Decompress To file:" + filePath + " with bytes:" + source.Length);
			} catch (System.Exception e){
				success = false;
				KDebug.Log(".. KFileMgr.DecompressToDisk bytes:{0} exception:{1}", source.Length,  e.Message);
				// no need decompress
				if (outputStream != null) {
					outputStream.SetLength(0);
					outputStream.Position = 0;
					outputStream.Write(source, 0, source.Length);
					success = true;
				}
			} finally {
				if (outputGzipStream != null) {
					outputGzipStream.Close();
				}
				if (outputStream != null) {
					outputStream.Close();
				}
			}
			return success;
		}
		
		public void DeleteFile(string fp) {
			if (File.Exists(fp)) {
				File.Delete(fp);
			}
		}

		public void DeleteFile(KFile f) {
			string fp = GetFullCacheFileName(f.id);
			DeleteFile(fp);
		}

		/// <summary>
		/// Creates only the parent folder of the given file path; the file itself is not created.
		/// </summary>
		public static void CreateFileNeedDirectory(string path)
		{
			path = Directory.GetParent(path).FullName;
			if (!Directory.Exists(path)) {
				Directory.CreateDirectory(path);
			}
		}
		
		/// <summary>
		/// Worker thread shared by every save of this instance. It is started on demand and cleared
		/// when it exits after a long idle spell.
		/// </summary>
		private Thread thread;
		private Queue<TTask> tQueue = new Queue<TTask>();
		
		public class TTask {
			public bool done;
			public TWrite data;
			public System.Action<TWrite> action;
		}
		
		protected void InitThread() {
			if (thread == null) {
				thread = new Thread(Thread_Run);
				thread.Start();
			}
		}
		/// <summary>
		/// InitThread runs inside the lock, and the idle exit in Thread_Run also takes the lock.
		/// Either the exiting thread sees the new task, or thread is already null and a new worker
		/// is started.
		/// </summary>
		private TTask PushToThread(TWrite tw, System.Action<TWrite> action) {
			var t = new TTask();
			t.data = tw;
			t.action = action;
			lock(tQueue) {
				InitThread();
				tQueue.Enqueue(t);
			}
			return t;
		}
		
		/// <summary>
		/// Aborts the worker and clears the field; tasks still queued wait for the next
		/// PushToThread, which starts a new thread.
		/// </summary>
		protected void KillThread() {
			lock(tQueue) {
				if (thread != null && thread.IsAlive) {
					thread.Abort();
				}
				thread = null;
			}
		}
		
		/// <summary>
		/// Checks the queue every 50 ms. After 600 empty checks in a row, about 30 seconds, with
		/// the queue still empty, it clears thread and exits. done is set only after the action has
		/// returned.
		/// </summary>
		protected void Thread_Run() {
			TTask t;
			int sleepCount = 0;
			while(true) {
				t = null;
				lock(tQueue) {
					if (tQueue.Count > 0) {
						t = tQueue.Dequeue();
					}
				}
				if(t != null) {
					sleepCount = 0;
					t.action(t.data);
					t.done = true;
				} else {
					sleepCount++;
					Thread.Sleep(50);
				}
				if (sleepCount >= 600) {
					lock(tQueue) {
						if (tQueue.Count == 0) {
							thread = null;
							break;
						}
					}
				}
			}
		}

	}
}
