/*
 * Tracks each file's built-in, local-cache and remote version strings and merges incoming entries
 * into them by source kind. MergeFrom copies only the fields that belong to the given source, and
 * GetVersion and SetVersion pick one of the three strings by FileType. KFileTime holds per-file
 * timestamps that DebugLogTime turns into durations. KFileStatus queues callbacks for a file that
 * is loading.
 */
using UnityEngine;
using System;

namespace RENNOTO {
	public class KFileTime{
		public float downLoadTime;
		public float downEndTime;
		public float saveToDiskTime;
		public float mountTime;
		
		public float downTime;
		public float saveTime;
	}
	public class KFile {
		public string id;
		public string name;
		public bool compressed;
		public string cache_version;
		public string buildIn_version;
		public string remote_version;
	  
		public string subPath = string.Empty;
	  	public KFileTime fTime = new KFileTime();
	  	
	  	public long unzipSize;
	  	public long zipSize;
	  
		public KFile(){}
		
		/// <summary>
		/// Leaves this entry unchanged when the names differ. A BuildIn source copies nothing, and
		/// a LocalCache source copies only cache_version. A Remote source copies remote_version,
		/// subPath, zipSize and compressed.
		/// </summary>
		public void MergeFrom(KFile f, FileType ft=FileType.Remote){
			if(f.name!=this.name)
				return;
			switch(ft){
				case FileType.BuildIn:{
					break;
				}
				case FileType.LocalCache:{
					this.cache_version = f.cache_version;
					break;
				}
				case FileType.Remote:{
					this.remote_version = f.remote_version;
			    	this.subPath = f.subPath;
			    	// Tests the value just copied in, so an entry whose remote version came in
			    	// null or empty takes its own buildIn_version instead.
			    	if(string.IsNullOrEmpty(remote_version)){
			    		remote_version = buildIn_version;
			    	}

			    	this.zipSize = f.zipSize;
			    	this.compressed = f.compressed;
					break;
				}
			}
		}
		
		/// <summary>
		/// Returns null for any FileType outside the three handled cases.
		/// </summary>
		public string GetVersion(FileType ft){
			string ver = null;
			switch(ft){
				case FileType.BuildIn:{
					ver = this.buildIn_version;
					break;
				}
				case FileType.LocalCache:{
					ver = this.cache_version;
					break;
				}
				case FileType.Remote:{
					ver = this.remote_version;
					break;
				}
			}
			return ver;
		}
		
		public void SetVersion(string ver, FileType ft){
			switch(ft){
				case FileType.BuildIn:{
					this.buildIn_version = ver;
					break;
				}
				case FileType.LocalCache:{
					this.cache_version = ver;
					break;
				}
				case FileType.Remote:{
					this.remote_version = ver;
					break;
				}
			}
		}
		
		public void DebugLogTime(){
			// For example, downLoadTime 2.0 and downEndTime 5.5 give downTime 3.5; saveTime is
			// measured from downEndTime.
			fTime.downTime = fTime.downEndTime - fTime.downLoadTime;
			fTime.saveTime = fTime.saveToDiskTime - fTime.downEndTime;
			ValnoVia.Util.KDebug.Log("............... KFile Time:{0} time:\n{1}",this.id,FC.JSON.SerializeObject(fTime));
		}

		/// <summary>
		/// Plain string equality, so two null versions count as the same.
		/// </summary>
		public static bool IsSameVersion(string a, string b) {
			return a == b;
		}

		public static bool IsDifferentVersion(string a, string b) {
			return a != b;
		}

		public void UpdateCacheToRemoteVersion()
		{
			this.cache_version =  this.remote_version;
		}

		public override string ToString ()
		{
			return "id:"+id+" , name:"+name+" , compressed:"+compressed+" , cache_version:"+cache_version+
			" , buildIn_version:"+buildIn_version+" , remote_version:"+remote_version;
		}

		/// <summary>
		/// A raw path that begins with "{" gives defaultPath; rawPath must be non-null for
		/// StartsWith.
		/// </summary>
		public static string GetBuildPath(string rawPath, string defaultPath){
			if(rawPath.StartsWith("{")){
				return defaultPath;
			}
			return rawPath;
		}
	}
	
	/// <summary>
	/// Callbacks come back first-in first-out, and PopCallBack returns null once the queue is
	/// empty.
	/// </summary>
	internal class KFileStatus{
		public bool isLoading = false;
		protected System.Collections.Generic.Queue<object> cbs = new System.Collections.Generic.Queue<object>();
		public KFileStatus ()
		{
		}
		
		public void PushCallBack(object cb){
			this.cbs.Enqueue(cb);
		}
		
		public object PopCallBack(){
			if(this.cbs.Count > 0){
				return this.cbs.Dequeue();
			}
			return null;
		}
	}
}
