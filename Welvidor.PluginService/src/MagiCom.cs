using System;
using System.Runtime.InteropServices;

namespace Welvidor.PluginService
{
    /// <summary>
    /// Process-wide wrapper around the BelviLix COM object. Every call holds lockobject, checks the
    /// connection first, and turns a nonzero result into InvalidOperationException.
    /// </summary>
    public class MagiCom
    {

        #region Static part

        private static MagiCom Instance = null;
        private static object lockobject = new object();

        #endregion

        #region Private part

        /// <summary>
        /// This stays null when no running BelviLix object is registered, or when the object does
        /// not implement this interface.
        /// </summary>
        private MagiComSrv.IBelviLix201104 mc = null;

        /// <summary>
        /// Connect to BelviLix object
        /// </summary>
        private MagiCom()
        {
            try
            {
                // Connect with BelviLix
                object MagiObject = Marshal.GetActiveObject("MagiComSrv.BelviLix");
                // The 'as' cast gives null rather than throwing when the interface does not match.
                mc = MagiObject as MagiComSrv.IBelviLix201104;
            }
            catch
            {
                // BelviLix connection probably failed because BelviLix was not loaded...
                mc = null;
            }

            // When mc is null this throws, so construction fails instead of returning an unusable
            // instance.
            CheckLoaded();
        }

        /// <summary>
        /// Checks if BelviLix is loaded
        /// </summary>
        /// <returns></returns>
        public bool IsLoaded()
        {
            lock (lockobject)
            {
                return mc != null;
            }
        }

        #endregion

        /// <summary>
        /// Gets the MagiCom active BelviLix
        /// </summary>
        /// <returns></returns>
        public static MagiCom GetInstance()
        {
            // Set when the cached instance fails its health check and must be rebuilt.
            bool _getInstance = false;
            if (Instance == null)
            {
                lock (lockobject)
                {
                    // Construction throws when BelviLix is not running, so the first call fails
                    // rather than returning null.
                    Instance = new MagiCom();
                }
            }
            else
            {
                lock (lockobject)
                {
                    try
                    {
                        // Every call with a cached instance pays for a COM version read to confirm
                        // the connection is still alive.
                        if (Instance.GetVersion() == 0)
                        {
                            Instance = null;
                            _getInstance = true;
                        }
                    }
                    catch (System.Exception)
                    {
                        Instance = null;
                        _getInstance = true;
                    }
                }
            }

            //Change.16062016, Since there is a problem then card is opened several times quickly.
            if (_getInstance)
            {
                // The rebuild happens outside the lock. Instance is null at this point, so the
                // recursive call takes the construction branch.
                Instance = GetInstance();
            }

            return Instance;
        }

        /// <summary>
        /// Returns last BelviLix error message
        /// </summary>
        /// <returns></returns>
        public string GetLastError()
        {
            lock (lockobject)
            {
                CheckLoaded();
                // The message text comes straight from BelviLix, and the wrapper logs it the same
                // way as the other errors.
                return mc.getLastError();
            }
        }

        /// <summary>
        /// Returns BelviLix version number using YYMMDD nn format (YY is year, MM is month, DD is day,
        ///nn is BelviLix build version)
        /// </summary>
        /// <returns></returns>
        public int GetVersion()
        {
            lock (lockobject)
            {
                CheckLoaded();
                // Unlike the other calls, here 0 means failure. Any other value is the version
                // number.
                int res = mc.getVersion();
                if (res == 0)
                {
                    ThrowAndLog(res, mc.getLastError());
                }
                else
                {
                    Log(string.Format("GetVersion returning {0}.", res));
                }

                return res;
            }
        }

        /// <summary>
        /// Returns BelviLix part attribute value
        /// </summary>
        /// <param name="PartHandle"></param>
        /// <param name="AttName"></param>
        /// <returns></returns>
        public string GetPartAtt(string PartHandle, string AttName)
        {
            lock (lockobject)
            {
                CheckLoaded();
                string AttrValue = "";
                // The attribute is returned as a string. Callers that need other types convert it
                // themselves.
                int res = mc.getPartAtt(PartHandle, AttName, out AttrValue);
                if (res != 0)
                    ThrowAndLog(res, mc.getLastError());
                else
                    Log(string.Format("GetPartAtt returning {0}.", AttrValue));

                return AttrValue;
            }
        }

        /// <summary>
        /// Sets part attribute value
        /// </summary>
        /// <param name="PartHandle"></param>
        /// <param name="AttName"></param>
        /// <param name="AttrValue"></param>
        public void SetPartAtt(string PartHandle, string AttName, string AttrValue)
        {
            lock (lockobject)
            {
                CheckLoaded();
                int res = mc.setPartAtt(PartHandle, AttName, AttrValue);
                if (res != 0)
                    ThrowAndLog(res, mc.getLastError());
                else
                    Log(string.Format("SetPartAtt set value: {0}.", AttrValue));
            }
        }

        /// <summary>
        /// Reads point
        /// </summary>
        /// <param name="PartHandle"></param>
        /// <param name="AttName"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="z"></param>
        public void GetPartAttPoint(string PartHandle, string AttName, out double x, out double y, out double z)
        {
            lock (lockobject)
            {
                CheckLoaded();
                // Initialising the out values is required by C# before the method can return, even
                // though the COM call overwrites them.
                x = 0; y = 0; z = 0;
                int res = mc.getPartAttPoint(PartHandle, AttName, out x, out y, out z);
                if (res != 0)
                    ThrowAndLog(res, mc.getLastError());
                else
                    Log(string.Format("GetPartAttPoint retuning {0},{1},{2}.", x, y, z));
            }
        }

        /// <summary>
        /// Sets point
        /// </summary>
        /// <param name="PartHandle"></param>
        /// <param name="AttName"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="z"></param>
        public void SetPartAttPoint(string PartHandle, string AttName, double x, double y, double z)
        {
            lock (lockobject)
            {
                CheckLoaded();
                int res = mc.setPartAttPoint(PartHandle, AttName, x, y, z);
                if (res != 0)
                    ThrowAndLog(res, mc.getLastError());
                else
                    Log(string.Format("SetPartAttPoint set {0},{1},{2}.", x, y, z));
            }

        }

        /// <summary>
        /// Reads part attribute of type double 
        /// </summary>
        /// <param name="PartHandle"></param>
        /// <param name="AttName"></param>
        public double GetPartAttDouble(string PartHandle, string AttName)
        {
            lock (lockobject)
            {
                CheckLoaded();
                double AttrValue = 0;
                int res = mc.getPartAttDouble(PartHandle, AttName, out AttrValue);
                if (res != 0)
                    ThrowAndLog(res, mc.getLastError());
                else
                    Log(string.Format("GetPartAttDouble returning {0}.", AttrValue));

                return AttrValue;
            }
        }

        /// <summary>
        /// Sets part attribute of type double 
        /// </summary>
        /// <param name="PartHandle"></param>
        /// <param name="AttName"></param>
        /// <param name="AttrValue"></param>
        public void SetPartAttDouble(string PartHandle, string AttName, double AttrValue)
        {
            lock (lockobject)
            {
                CheckLoaded();
                int res = mc.setPartAttDouble(PartHandle, AttName, AttrValue);
                if (res != 0)
                    ThrowAndLog(res, mc.getLastError());
                else
                    Log(string.Format("GetPartAttDouble set {0}.", AttrValue));
            }
        }

        /// <summary>
        /// Creates a new part
        /// </summary>
        /// <param name="XmlParams"></param>
        public string CreatePart(string XmlParams)
        {
            lock (lockobject)
            {
                CheckLoaded();
                string AutocadHandles = "";
                int res = mc.createPart(XmlParams, out AutocadHandles);
                if (res != 0)
                    ThrowAndLog(res, mc.getLastError());
                else
                    Log(string.Format("CreatePart returning {0}.", AutocadHandles));

                return AutocadHandles;
            }
        }

        public string[] SelectPart(string XmlParams)
        {
            lock (lockobject)
            {
                CheckLoaded();
                string AutocadHandles = "";
                int res = mc.selectPart(XmlParams, out AutocadHandles);
                if (res != 0)
                    ThrowAndLog(res, mc.getLastError());
                else
                    Log(string.Format("SelectPart returning {0}.", AutocadHandles));

                // Handles are separated by single spaces. An empty result gives a one-element
                // array holding "".
                return AutocadHandles.Split(' ');
            }
        }

        /// <summary>
        /// Creates a connection stub
        /// </summary>
        /// <param name="XmlParams"></param>
        /// <returns></returns>
        public string CreateConnectionStub(string XmlParams)
        {
            lock (lockobject)
            {
                CheckLoaded();
                string AutocadHandles = "";
                int res = mc.createConnectionStub(XmlParams, out AutocadHandles);
                if (res != 0)
                    ThrowAndLog(res, mc.getLastError());
                else
                    Log(string.Format("CreateConnectionStub returning {0}.", AutocadHandles));

                return AutocadHandles;
            }
        }

        /// <summary>
        /// Sets binary variable in memory pool
        /// </summary>
        /// <param name="IVar"></param>
        /// <param name="SizeInBytes"></param>
        public void SetBinVariableSize(int IVar, int SizeInBytes)
        {
            lock (lockobject)
            {
                CheckLoaded();
                int res = mc.setBinVariableSize(IVar, SizeInBytes);
                if (res != 0)
                    ThrowAndLog(res, mc.getLastError());
                else
                    Log(string.Format("SetBinVariableSize setting {0}.", IVar));
            }
        }

        /// <summary>
        /// writes binary data to binary variable
        /// </summary>
        /// <param name="IVar"></param>
        /// <param name="OffsetInBytes"></param>
        /// <param name="HexData"></param>
        public void SetBinVariableData(int IVar, int OffsetInBytes, string HexData)
        {
            lock (lockobject)
            {
                CheckLoaded();
                // HexData is written at OffsetInBytes into a slot that SetBinVariableSize must
                // already have sized.
                int res = mc.setBinVariableData(IVar, OffsetInBytes, HexData);
                if (res != 0)
                    ThrowAndLog(res, mc.getLastError());
                else
                    Log(string.Format("SetBinVariableData setting {0}.", HexData));
            }
        }

        /// <summary>
        /// Frees binary variable in memory pool
        /// </summary>
        /// <param name="IVar"></param>
        public void FreeBinVariable(int IVar)
        {
            lock (lockobject)
            {
                CheckLoaded();
                int res = mc.freeBinVariable(IVar);
                if (res != 0)
                    ThrowAndLog(res, mc.getLastError());
                else
                    Log(string.Format("FreeBinVariable setting {0}.", IVar));
            }
        }

        public void ManageProductData(string XmlParams)
        {
            lock (lockobject)
            {
                CheckLoaded();
                int res = mc.manageProductData(XmlParams);
                if (res != 0)
                    ThrowAndLog(res, mc.getLastError());
                else
                    Log(string.Format("ManageProductData setting {0}.", XmlParams));
            }
        }

        public void ErasePart(string XmlParams)
        {
            lock (lockobject)
            {
                CheckLoaded();
                int res = mc.erasePart(XmlParams);
                if (res != 0)
                    ThrowAndLog(res, mc.getLastError());
                else
                    Log(string.Format("ErasePart ({0}).", XmlParams));
            }
        }

        public void MovePart(string XmlParams)
        {
            lock (lockobject)
            {
                CheckLoaded();
                int res = mc.movePart(XmlParams);
                if (res != 0)
                    ThrowAndLog(res, mc.getLastError());
                else
                    Log(string.Format("MovePart ({0}).", XmlParams));
            }
        }

        public string ManageCalculationDatabase(string XmlParams)
        {
            lock (lockobject)
            {
                CheckLoaded();
                string Response = "";
                // Response is returned as given, with no parsing.
                int res = mc.manageCalculationDatabase(XmlParams, out Response);
                if (res != 0)
                    ThrowAndLog(res, mc.getLastError());
                else
                    Log(string.Format("ManageCalculationDatabase ({0}).", XmlParams));

                return Response;
            }
        }


        public void SelectProduct(string XmlParams)
        {
            lock (lockobject)
            {
                CheckLoaded();
                int res = mc.selectProduct(XmlParams);
                if (res != 0)
                    ThrowAndLog(res, mc.getLastError());
                else
                    Log(string.Format("SelectProduct ({0}).", XmlParams));
            }
        }

        public void Calculate(string XmlParams)
        {
            lock (lockobject)
            {
                CheckLoaded();
                int res = mc.calculate(XmlParams);
                if (res != 0)
                    ThrowAndLog(res, mc.getLastError());
                else
                    Log(string.Format("Calculate ({0}).", XmlParams));
            }
        }


        #region Private methods

        /// <summary>
        /// Throws InvalidOperationException "(-1) BelviLix is not loaded" when there is no COM
        /// object.
        /// </summary>
        private void CheckLoaded()
        {
            if (!IsLoaded())
            {
                ThrowAndLog(-1, ERR_MACICAD_NOT_LOADED);
            }
        }
        #endregion

        #region Static methods and fields

        private static readonly string ERR_MACICAD_NOT_LOADED = "BelviLix is not loaded";
        /// <summary>
        /// While this is false, success messages are dropped. Errors are always traced by
        /// ThrowAndLog.
        /// </summary>
        private static bool LogEverything = false;

        /// <summary>
        /// Throw exception and log it
        /// </summary>
        /// <param name="err"></param>
        /// <param name="msg"></param>
        private static void ThrowAndLog(int err, string msg)
        {
            // For example, err 3 with message "x" becomes "(3) x", and this same text is both
            // traced and thrown.
            string message = string.Format("({0}) {1}", err, msg);
            System.Diagnostics.Trace.WriteLine(message);
            throw new System.InvalidOperationException(message);
        }

        /// <summary>
        /// Logs message
        /// </summary>
        /// <param name="msg"></param>
        private static void Log(string msg)
        {
            if (LogEverything) System.Diagnostics.Trace.WriteLine(msg);
        }

        #endregion
    }
}
