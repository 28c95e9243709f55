/*
 * Ties a license to this machine by fingerprinting its hardware through WMI queries, and checks or
 * obtains a license key. The constructor fills the query list. CollectHardwareIds and
 * QueryHardware turn query results into identity strings, which BuildHardwareCode hashes into a
 * code and CheckLicense hashes again to match against the parts of a 59-character key. A key comes
 * from the online service in ActivateOnline or from a per-key file, and a matching key is written
 * back to that file. The numeric key set through SetKey seeds every hash and names the file, so
 * set it before other calls.
 */
using System;
using System.IO;
using System.Management;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Net;

internal sealed class LicenseValidator {
	/// <summary>
	/// Hash seed and part of the license file name; while it is zero, NeedsActivation returns true
	/// without checking anything.
	/// </summary>
	private int _m_key=0;
	private string _m_serialNumber=string.Empty;
	private ManagementObjectSearcher _m_searcher=null;
	private List<string> _m_hardwareIds=null;
	private List<string> _m_queries=null;
	private string _m_licenseKey=string.Empty;
	private System.Net.IWebProxy _m_proxy=null;
	private HashIdGenerator _m_hasher=null;

	internal LicenseValidator(){
		_m_queries=new List<string>();
		_m_queries.Add(StringTable.GetString(-123698958));
		_m_queries.Add(StringTable.GetString(-123699008));
		_m_queries.Add(StringTable.GetString(-123698401));
		_m_queries.Add(StringTable.GetString(-123698359));
		_m_queries.Add(StringTable.GetString(-123698273));
		_m_queries.Add(StringTable.GetString(-123698206));
		_m_queries.Add(StringTable.GetString(-123698654));
		_m_queries.Add(StringTable.GetString(-123698597));
		_m_queries.Add(StringTable.GetString(-123698543));
		_m_queries.Add(StringTable.GetString(-123698473));
		_m_queries.Add(StringTable.GetString(-123697903));
		_m_queries.Add(StringTable.GetString(-123697818));
		_m_queries.Add(StringTable.GetString(-123697747));
		_m_queries.Add(StringTable.GetString(-123697680));
		_m_queries.Add(StringTable.GetString(-123698113));
		_m_queries.Add(StringTable.GetString(-123698174));
		_m_queries.Add(StringTable.GetString(-123698101));
		_m_queries.Add(StringTable.GetString(-123698040));
		_m_queries.Add(StringTable.GetString(-123697960));
		_m_queries.Add(StringTable.GetString(-123697364));
		_m_queries.Add(StringTable.GetString(-123697334));
		_m_queries.Add(StringTable.GetString(-123697263));
		_m_queries.Add(StringTable.GetString(-123697206));
		_m_queries.Add(StringTable.GetString(-123697647));
		_m_hasher=new HashIdGenerator();
	}
	internal int GetKey() { return _m_key; }
	internal void SetKey(int key){ _m_key=key;}

	internal string GetSerialNumber() { return _m_serialNumber; }
	internal void SetSerialNumber(string serialNumber){ _m_serialNumber=serialNumber;}

	internal string GetLicenseKey() { return _m_licenseKey; }
	internal void SetLicenseKey(string licenseKey){ _m_licenseKey=licenseKey;}

	internal string GetHardwareCode(){ return BuildHardwareCode();}
	/// <summary>
	/// Short-circuits: with a zero key the license is not checked; otherwise CheckLicense runs,
	/// which may read and write the license file.
	/// </summary>
	internal bool NeedsActivation(){ return _m_key==0 || CheckLicense();}
	internal bool Activate(string serialNumber, ProgressBar progressBar) { return ActivateOnline(serialNumber,progressBar);}
	internal bool IsKeyValid(string key) { return ValidateKey(key);}

	#region pvt Methods

	private string BuildHardwareCode(){
		var result = string.Empty;
		try{
			CollectHardwareIds();

			// Relies on CollectHardwareIds leaving at least ten ids; with fewer, the indexing
			// throws and the catch returns an empty code. Each hashed id is followed by the
			// separator, and trailing separator characters are trimmed afterwards.
			for(int i=0; i < 10; i++){
				result += _m_hasher.MakeHashedKey(_m_hardwareIds[i], _m_key, 5) + StringTable.GetString(-123697479);
			}
			result= result.TrimEnd(StringTable.GetString(-123697479).ToCharArray());
		}
		catch { result= string.Empty;}
		return result;
	}
	private bool CheckLicense(){
		var result = false;
		try{
			// A held key that is not exactly 59 characters is replaced by the file contents; a
			// missing file is created empty, so a first run reads an empty key and returns false.
			if(_m_licenseKey.Length != 59){
				_m_licenseKey = ReadLicenseFile(_m_key);
				if(_m_licenseKey.Length != 59){
					return false;
				}
			}
			List<string> parts = new List<string>();
			parts.AddRange(_m_licenseKey.Split(StringTable.GetString(-123697479).ToCharArray()));

		  int pcount = 0;

		  // Each live identity is hashed twice and looked up among the key's separator-delimited
		  // parts; both loops stop once more than three match.
		  foreach (string query in _m_queries) {
		    foreach (string id in QueryHardware(query)) {
		      string hashed = _m_hasher.MakeHashedKey(id, _m_key, 5);

		      hashed = _m_hasher.MakeHashedName(hashed,_m_key,5);

		      if (parts.Contains(hashed)) {
		        pcount++;
		        if (pcount > 3) break;
		      }
		    }
		    if (pcount > 3)  break;
		  }
		  // Four or more matches accept the key and save it to the file. Any exception, including
		  // file errors rethrown by the persistence methods, makes the check return false.
		  if(pcount > 3) {
        WriteLicenseFile(_m_key, _m_licenseKey);
        result = true;
      }
		}
		catch {result= false;}

    return result;
	}
	private void CollectHardwareIds(){
		try {
			if(_m_hardwareIds==null) {
				_m_hardwareIds= new List<string>();
			}
			// Once ten ids are cached, the hardware is not queried again.
			if(_m_hardwareIds.Count>9) return;

			foreach(var query in _m_queries){
				foreach(var id in QueryHardware(query)){
					if(!_m_hardwareIds.Contains(id)){
						_m_hardwareIds.Add(id);
						if(_m_hardwareIds.Count>9) break;
					}
				}
				if(_m_hardwareIds.Count>9) break;
			}

			// Pads a short list with hashes of random numbers, skipping duplicates. With 6 real
			// ids, i runs from 6 to 14, nine attempts, and the loop stops when the fourth new id
			// brings the count to ten.
			if (_m_hardwareIds.Count < 10) {
				Random random = new Random(DateTime.Now.Millisecond);

				for (int i = _m_hardwareIds.Count; i < 15; i++) {
					var id = _m_hasher.MakeHashedKey(Convert.ToString(random.Next()), _m_key, 5);
					if (!_m_hardwareIds.Contains(id)) {
						_m_hardwareIds.Add(id);
						if(_m_hardwareIds.Count>9) break;
					}
				}
			}
		}
		catch {}
	}

	/// <summary>
	/// Builds one identity per result row from the query text and the row's name/value pairs,
	/// values upper-cased. Rows with any empty property and duplicate rows are dropped, and
	/// failures are swallowed, so the list may be empty.
	/// </summary>
	private List<string> QueryHardware(string query) {
		ManagementObject managementObject;
		var result = new List<string>();
		try {
			_m_searcher = new ManagementObjectSearcher(query);
			foreach (var item in _m_searcher.Get()) {
				managementObject = (ManagementObject)item;
				try {
          bool hasEmptyValue = false;
          string text = string.Empty;
          foreach (PropertyData property in managementObject.Properties) {
            string value = System.Convert.ToString(property.Value).Trim();
            if (value.Length > 0 ) {
              text +=  property.Name + StringTable.GetString(-123697487) + value.ToUpperInvariant().Trim() + StringTable.GetString(-123675533);
            }
            else hasEmptyValue = true;
          }

          text=StringTable.GetString(-123679631) + query + StringTable.GetString(-123697494) + text.Trim(StringTable.GetString(-123697501).ToCharArray());
			    if(!hasEmptyValue) { 
            if (!result.Contains(text)) result.Add(text);
          }
        }
			  catch {}
			}
		}
		catch {}
		return result;
	}

	/// <summary>
	/// Without separators the key must be 30 characters: the first 7 decode to a number, and the
	/// other 23 must equal the hex code that number gives under the current key. Null input throws
	/// inside the try and yields false.
	/// </summary>
	private bool ValidateKey(string key) {
		string cleaned;
		var result = false;
		try {
			cleaned = key.Trim().Replace(StringTable.GetString(-123697479), string.Empty);
			if(cleaned.Length == 30) {
				int code = _m_hasher.DecodeNumber(cleaned.Substring(0,7));

				if(_m_hasher.ToHexCode(code,_m_key).Equals(cleaned.Substring(7))){
					result=true;
				}
			}
		}
		catch { result= false;}
		return result;
	}

	/// <summary>
	/// Clears any held key first, so a failed activation leaves none; a key that is received is
	/// only held in memory here.
	/// </summary>
	private bool ActivateOnline(string serialNumber, ProgressBar progressBar) {
	  Tan.Soap.myWS service;
		var result = false;
		_m_licenseKey = string.Empty;
		try {
			progressBar.Value = 0;
			// DoEvents after each step lets the progress bar repaint while the blocking calls run
			// on the UI thread.
			progressBar.PerformStep();
			Application.DoEvents();

			service = new Tan.Soap.myWS();
			_m_proxy = service.Proxy;
			progressBar.PerformStep();
			Application.DoEvents();

			// Get the IE current proxy settings and pass to web client
			if (WebRequest.DefaultWebProxy.GetProxy(new Uri(StringTable.GetString(-123697508))).ToString() != StringTable.GetString(-123697415)){
				// Taken only when the default proxy resolves the fixed address to something other
				// than the fixed string; otherwise the service keeps its own proxy.
				_m_proxy=WebRequest.DefaultWebProxy;
				_m_proxy.Credentials = CredentialCache.DefaultCredentials;
			}

			progressBar.PerformStep();
			Application.DoEvents();

			service.Proxy =_m_proxy;

			progressBar.PerformStep();
			Application.DoEvents();

			// Only a reply of exactly 59 characters, the length CheckLicense requires, counts as a
			// key.
			_m_licenseKey= service.CommitIt(serialNumber);
			if (_m_licenseKey.Length != 59){
				_m_licenseKey=string.Empty;
				result= false;
			}
			else {
				result= true;
			}
		}
		catch {
			_m_licenseKey=string.Empty;
			result= false;
		}
		progressBar.Value = 50;
		Application.DoEvents();
		return result;
	}
	#endregion
	#region Persistence

	/// <summary>
	/// Creates the folder under the common application data folder and an empty file when missing;
	/// errors go to the caller.
	/// </summary>
	private string GetLicenseFilePath(){
		var result = string.Empty;
		try {
			string path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);

			path = Path.Combine(path, StringTable.GetString(-123697433));

			path = EnsureDirectory(path);

			path = Path.Combine(path, StringTable.GetString(-123697449) + Convert.ToString(_m_key) + StringTable.GetString(-123697457));

			if(!File.Exists(path)) File.WriteAllText(path, string.Empty);

			result = path;
		}
		catch  { throw; }
		return result;
	}
	/// <summary>
	/// Only a newly created directory gets an inheritable full-control rule for the named account;
	/// if setting it fails, the directory is used anyway.
	/// </summary>
	private string EnsureDirectory(string path) {
		var result = string.Empty;
		try {
			if (!System.IO.Directory.Exists(path)) {
				System.IO.Directory.CreateDirectory(path);
				System.IO.DirectoryInfo directory = new System.IO.DirectoryInfo(path);
				try {
					System.Security.AccessControl.DirectorySecurity security = System.IO.Directory.GetAccessControl(path);

					var account = new System.Security.Principal.NTAccount(StringTable.GetString(-123696838));

					var rule = new System.Security.AccessControl.FileSystemAccessRule((System.Security.Principal.IdentityReference)account,
								System.Security.AccessControl.FileSystemRights.FullControl,
								System.Security.AccessControl.InheritanceFlags.ContainerInherit | System.Security.AccessControl.InheritanceFlags.ObjectInherit,
								System.Security.AccessControl.PropagationFlags.None,
								System.Security.AccessControl.AccessControlType.Allow);

					security.AddAccessRule(rule);

					directory.SetAccessControl(security);
				}
				catch {}
				
				result = directory.FullName;
			}
			else {
				result = path;
			}
		}
		catch { throw; }
		return result;
	}
	private string ReadLicenseFile(int key) {
		var result = string.Empty;
		try {
			var path = GetLicenseFilePath();
			var content = System.IO.File.ReadAllText(path);
			result = content;
		}
		catch { throw; }
		return result;
	}
	/// <summary>
	/// Skips the write when the file already holds the same key.
	/// </summary>
	private void WriteLicenseFile(int key, string licenseKey) {
		try {
			var path = GetLicenseFilePath();
			var current = ReadLicenseFile(key);
			if(licenseKey != current) {
				System.IO.File.WriteAllText(path, licenseKey);
			}
		}
		catch { throw; }
	}
	#endregion
}
