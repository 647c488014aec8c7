/*
 * Lazily creates one shared console logger whose output is off by default. Every write method
 * checks the same flag, so nothing prints until EnableLogPrint is called, and each line starts
 * with a local timestamp and a prefix from StringConstants that marks it as an ordinary, error or
 * native-error line.
 */
using System;
using System.Runtime.CompilerServices;

namespace Shared
{//shared namespace for class Logger
    class Logger{
        private static volatile Logger instance = null;
        private static readonly object syncRoot = new Object();
        /// <summary>
        /// Starts false, so output stays silent until EnableLogPrint sets it.
        /// </summary>
        private bool _bDebugLogEnable;

        private Logger(){}

        /// Singleton Getter
        ///
        /// Method is for get singleton instance.
        ///
        /// returns: Singleton Instance
        [MethodImpl(MethodImplOptions.Synchronized)]
        internal static Logger getInstance()
        {
            // The lock serializes first use, so concurrent callers cannot each construct a
            // separate instance.
            lock (syncRoot) {
                if (instance == null)
                    instance = new Logger();
                    
                return instance;
            }
        }

        internal void EnableLogPrint( ){
            _bDebugLogEnable = true;
        }

        internal void DisableLogPrint( ){
            _bDebugLogEnable = false;
        }

        internal void WriteLog(string log){
            if(_bDebugLogEnable){
                // The timestamp uses local time in the current culture's default format.
                Console.WriteLine(DateTime.Now.ToString() + StringConstants.getInstance().sLogPrefix + log);
            }
        }

        internal void WriteError(string log, Exception e){
            if(_bDebugLogEnable){
                // e must be non-null while printing is enabled, since its ToString text is
                // appended straight after the message.
                Console.WriteLine(DateTime.Now.ToString() + StringConstants.getInstance().sErrLogPrefix + log + e.ToString());
            }
        }

        internal void WriteError(string log){
            if(_bDebugLogEnable){
                Console.WriteLine(DateTime.Now.ToString() + StringConstants.getInstance().sErrLogPrefix + log);
            }
        }

        internal void WriteNativeError(string log){
            if(_bDebugLogEnable){
                Console.WriteLine(DateTime.Now.ToString() + StringConstants.getInstance().sNativeErrLogPrefix + log);
            }
        }
    }
}//shared namespace for class Logger
