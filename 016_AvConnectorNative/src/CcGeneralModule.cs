/*
 * Wraps a native plugin module found in a product directory, using "ccgen.dll" when no module name
 * is given, and reads an integer product id from it through the base class. Dispose does no
 * cleanup of its own and only passes the disposing flag on to the base class.
 */
using System;
using System.Runtime.ExceptionServices;

public class CcGeneralModule : CcModule
{
    #region Constructor
    public CcGeneralModule(string productPath, string ccModuleName) : base(productPath, ccModuleName)
    {
    }

    public CcGeneralModule(string productPath) : base(productPath, "ccgen.dll")
    {
    }
    #endregion

    public int GetProductId()
    {
        return GetCcPluginIntValue(26 /* CCGEN_INT_PRODUCT_ID */, 0);
    }

    [HandleProcessCorruptedStateExceptions]
    protected override void Dispose(Boolean disposing)
    {
        if (disposing)
        {
            try
            {
            }
            finally
            {
            // free native resources if there are any.
                base.Dispose(true);
            }
        }
        else
        {
            try
            {
            }
            finally
            {
            // free native resources if there are any.
                base.Dispose(false);
            }
        }
    }
}
