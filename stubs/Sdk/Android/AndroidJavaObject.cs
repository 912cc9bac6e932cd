// Stands in for Unity's Java bridge (UnityEngine.AndroidJavaObject, AndroidJavaClass) as seen by
// MkOBBDownloader: the Unity player with its activity, and the OBB downloader plugin, whose licence
// check always refuses and which has nothing downloaded. Any other class, method or field answers as
// on a device without it: with an AndroidJavaException.
using System;

namespace UnityEngine {
    public class AndroidJavaException : Exception {
        public AndroidJavaException(string message) : base(message) {
        }
    }

    public class AndroidJavaObject : IDisposable {
        private const string UnityPlayerClass = "com.unity3d.player.UnityPlayer";
        private const string ActivityClass = "android.app.Activity";
        private const string OBBDownloaderClass = "com.wellelin.mkobbdownloader.MkOBBDownloader";
        /** The plugin's statuses (MkOBBDownloader.MkOBBStatus): not checked yet, and the licence refused. */
        private const int StatusNotSet = 0;
        private const int StatusLicenseDontAllow = 4;

        private readonly string className;
        private int status = StatusNotSet;

        public AndroidJavaObject(string className, params object[] args) {
            if (className != UnityPlayerClass && className != ActivityClass && className != OBBDownloaderClass) {
                throw new AndroidJavaException("java.lang.ClassNotFoundException: " + className);
            }
            this.className = className;
        }

        public void Call(string methodName, params object[] args) {
            Invoke(methodName);
        }

        public ReturnType Call<ReturnType>(string methodName, params object[] args) {
            return (ReturnType) Invoke(methodName);
        }

        public FieldType GetStatic<FieldType>(string fieldName) {
            if (className == UnityPlayerClass && fieldName == "currentActivity") {
                return (FieldType) (object) new AndroidJavaObject(ActivityClass);
            }
            throw new AndroidJavaException("java.lang.NoSuchFieldError: " + className + "." + fieldName);
        }

        private object Invoke(string methodName) {
            if (className == OBBDownloaderClass) {
                switch (methodName) {
                    case "init":
                    case "dispose":
                        return null;
                    case "checkLicense":
                        status = StatusLicenseDontAllow;
                        return null;
                    case "getStatus":
                        return status;
                    case "getDownloadTotalBytes":
                    case "getDownloadTotalFileSize":
                        return 0L;
                }
            }
            throw new AndroidJavaException("java.lang.NoSuchMethodError: " + className + "." + methodName);
        }

        public void Dispose() {
        }
    }

    public class AndroidJavaClass : AndroidJavaObject {
        public AndroidJavaClass(string className) : base(className) {
        }
    }
}
