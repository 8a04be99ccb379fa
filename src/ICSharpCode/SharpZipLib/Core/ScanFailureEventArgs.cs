using System;

namespace ICSharpCode.SharpZipLib.Core {
    /// <summary>
    /// Arguments passed when scan failures are detected.
    /// </summary>
    public class ScanFailureEventArgs : EventArgs {
        #region Constructors

        /// <summary>
        /// Initialise a new instance of <see cref="ScanFailureEventArgs"></see>
        /// </summary>
        /// <param name="name">The name to apply.</param>
        /// <param name="e">The exception to use.</param>
        public ScanFailureEventArgs(string name, Exception e) {
            // Scanning continues by default. A handler sets ContinueRunning to false to stop it.
            name_ = name;
            exception_ = e;
            continueRunning_ = true;
        }
        #endregion

        #region Properties

        /// <summary>
        /// The applicable name.
        /// </summary>
        public string Name {
            get { return name_; }
        }

        /// <summary>
        /// The applicable exception.
        /// </summary>
        public Exception Exception {
            get { return exception_; }
        }

        /// <summary>
        /// Get / set a value indicating wether scanning should continue.
        /// </summary>
        public bool ContinueRunning {
            get { return continueRunning_; }
            set { continueRunning_ = value; }
        }
        #endregion

        #region Instance Fields
        string name_;
        Exception exception_;
        bool continueRunning_;
        #endregion
    }
}
