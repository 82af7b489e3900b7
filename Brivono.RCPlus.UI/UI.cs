/*
 * Declares a delegate for running code against a WebBrowser, numeric result codes for license and
 * paid-resource requests, payment currencies, response codes, and MSHTML COM interfaces that
 * expose an element's className through IDispatch.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Brivono.RCPlus.UI {
  public delegate object BrowserCallBack(WebBrowser browser);

  public enum LicenseRequestError : int {
    Successs = 0,
    NoRecord = 1,
    ParameterTooFew = 2,
    ResourceNotFound = 3,
    DeviceNotFound = 4,
    NotBuy = 5,
    LicenseMax = 6,
    LicGenError = 7,
    DatabaseError = 8,
  }

  /// <summary>
  /// Uses the same numbers as LicenseRequestError; only 6 changes meaning, to PayResourceMax.
  /// </summary>
  public enum PayResourceRequestError : int {
    Successs = 0,
    NoRecord = 1,
    ParameterTooFew = 2,
    ResourceNotFound = 3,
    DeviceNotFound = 4,
    NotBuy = 5,
    PayResourceMax = 6,
    LicGenError = 7,
    DatabaseError = 8,
  }

  /// <summary>
  /// Backed by a byte, so each currency fits in one byte.
  /// </summary>
  public enum PayType : byte {
    Unknown = 0,
    CNY = 1,
    Points = 2,
    USD = 3,
    EUR = 4,
  }

  /// <summary>
  /// SUCCESS and ERROR_SUCCESS share 0, so one switch cannot list both as case labels; 1 has no
  /// name.
  /// </summary>
  public enum ResponseCode : uint {
    SUCCESS = 0,
    ERROR_SUCCESS = 0,
    FAILED = 2,
    SUCCESS_NEED_REGISTER = 3,
    ERROR_BAD_RESPONSE = 4,
    ERROR_UNKNOWN = 5,
    ERROR_FENVADOR_ERROR_RESP = 6,
    FAILED_NEED_EMAIL_AUTHENTICATION = 7,
  }
}

#region Custom

namespace mshtml {
  #region IHTMLElement

  /// <summary>
  /// Calls go through IDispatch by DispId, so the GUID and DispId must match MSHTML.
  /// </summary>
  [ComImport, Guid("3050F1FF-98B5-11CF-BB82-00AA00BDCE0B")]
  [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
  [TypeIdentifier]
  public interface IHTMLElement {
    // Properties

    [DispId(-2147417111)]
    string className { [return: MarshalAs(UnmanagedType.BStr)] 
                       [MethodImpl(MethodImplOptions.InternalCall)] 
                       [DispId(-2147417111)] get; 
                       // The setter marshals the string to a BSTR, as the getter does.
                       [MethodImpl(MethodImplOptions.InternalCall)] 
                       [DispId(-2147417111)]
                       [param: In]
                       [param: MarshalAs(UnmanagedType.BStr)]
                       set; }
  }

  #endregion IHTMLElement

  /// <summary>
  /// Cast target only (ImageRequest); no member is called through it.
  /// </summary>
  [ComImport, Guid("3050F240-98B5-11CF-BB82-00AA00BDCE0B"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
  public interface IHTMLImgElement {
  }
}

#endregion Custom
