/*
 * Turns native iOS error state and native strings into managed values. The P/Invoke entry points
 * bind to "__Internal", which on Unity iOS means symbols linked into the app binary itself.
 * getLastError reads the current native error code and message, maps the code to a CraftARError
 * string and then pops that error. The pointer helpers copy ANSI strings into managed strings and
 * then free the native memory with Marshal.FreeHGlobal. Callers therefore hand ownership of each
 * pointer to these helpers and must not touch it afterwards.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System;  //IntPtr

public class CommonsIOS {

    /// <summary>
    /// Values are numbered implicitly from 0 in declaration order, so the order has to match the
    /// native codes. Inserting or reordering a member shifts every later value and breaks
    /// ErrorCodeFromNative.
    /// </summary>
    private enum NativeErrorCodes {
        UNKNOWN_ERROR = 0,
        INTERNAL_ERROR,
        COLLECTION_MANAGER_EXTRACT_ERROR,
        COLLECTION_MANAGER_DELETE_ERROR,
        COLLECTION_MANAGER_INVALID_PARAMS,
        COLLECTION_MANAGER_SYNC_ERROR,
        COLLECTION_NOT_FOUND,
        COLLECTION_MISSING_FILES,
        COLLECTION_INVALID,
        COLLECTION_INVALID_ITEM,
        COLLECTION_ITEM_NOT_FOUND,
        COLLECTION_BUNDLE_VERSION_IS_OLD,
        COLLECTION_BUNDLE_SDK_VERSION_IS_OLD,
        ON_DEVICE_IR_COLLECTION_NOT_FOUND,
        ON_DEVICE_IR_NO_ACTIVE_COLLECTION,
        SEARCH_ERROR_IMAGE_NO_DETAILS,
        SEARCH_ERROR_IMAGE_TOO_SMALL,
        SEARCH_ERROR_READING_FILE,
        SEARCH_ERROR_IMAGE_HAS_TRANSPARENCY,
        CRAFTAR_MISSING_TOKEN,
        CRAFTAR_WRONG_TOKEN_FORMAT,
        CRAFTAR_INVALID_TOKEN,
        CRAFTAR_SDK_VERSION_APP_ID_NOT_FOUND,
        CRAFTAR_ITEM_AR_ERROR_UNKNOWN,
        CRAFTAR_ITEM_AR_ALREADY_ADDED,
        CRAFTAR_ITEM_AR_ERROR_INTERNAL,
        CRAFTAR_ITEM_AR_ERROR_INVALID_DATA,
        CRAFTAR_ITEM_AR_ERROR_DATA_GENERATING,
        CRAFTAR_ITEM_AR_ERROR_LIMIT_EXCEEDED,
        CRAFTAR_ITEM_AR_ERROR_WRONG_LICENSE,
    }

    [DllImport( "__Internal", EntryPoint="_GetLastErrorCode" )]
    public static extern int _GetLastErrorCode(  );

    [DllImport( "__Internal", EntryPoint="_GetLastErrorMessage" )]
    public static extern IntPtr _GetLastErrorMessage(  );

    [DllImport ("__Internal", EntryPoint="_PopLastError")]
    public static extern void _PopLastError(  );
    
    /// <summary>
    /// The code and the message are read before _PopLastError runs, so both describe the same
    /// error.
    /// </summary>
    public static CraftARError getLastError() {
        String errorCode = ErrorCodeFromNative(CommonsIOS._GetLastErrorCode());
        // Anything ErrorCodeFromNative maps to INTERNAL_ERROR is reported as SEARCH_ERROR. That
        // covers UNKNOWN_ERROR, INTERNAL_ERROR and every unlisted code. For example, native 2
        // (COLLECTION_MANAGER_EXTRACT_ERROR) becomes INTERNAL_ERROR and then SEARCH_ERROR.
        if (errorCode.Equals(CraftARError.INTERNAL_ERROR)) {
            errorCode = CraftARError.SEARCH_ERROR;
        }

        String errorMessage = StringFromPtr(CommonsIOS._GetLastErrorMessage());
        CommonsIOS._PopLastError();

        return new CraftARError(errorCode, errorMessage);
    }

    /// <summary>
    /// Walks a native array of string pointers that ends with a null pointer. Slot i is read at ptr
    /// + i * IntPtr.Size, so on a 64-bit build the third string is at ptr + 16. Each string is
    /// freed as it is copied, and the array block itself is freed at the end. If the first slot is
    /// null, the result is an empty list and the array is still freed. ptr must not be null,
    /// because the first read happens before any check.
    /// </summary>
    public static List<String> StringListFromPtrArr(IntPtr ptr) {
        List<String> strList = new List<String>();
        
        IntPtr strPtr = Marshal.ReadIntPtr(ptr);
        long iteration = 0;
        while (!strPtr.Equals(IntPtr.Zero)) {
            strList.Add(StringFromPtr(strPtr));
            iteration++;
            strPtr = Marshal.ReadIntPtr(new IntPtr(ptr.ToInt64() + iteration * IntPtr.Size));
        }
        
        Marshal.FreeHGlobal(ptr);
        
        return strList;
    }

    /// <summary>
    /// PtrToStringAnsi copies the bytes into a managed string before the native buffer is released.
    /// That ordering is why the returned string stays valid.
    /// </summary>
    public static String StringFromPtr(IntPtr ptr) {
        String str = Marshal.PtrToStringAnsi(ptr);
        Marshal.FreeHGlobal(ptr);
        return str;
    }

    /// <summary>
    /// Several native codes collapse into one managed code. All the CRAFTAR_ITEM_AR_* codes and
    /// CRAFTAR_SDK_VERSION_APP_ID_NOT_FOUND become AR_ITEM_ERROR. The three token codes become
    /// TOKEN_IS_INVALID. Casting an out-of-range int to the enum does not throw, so such values
    /// reach default and become INTERNAL_ERROR.
    /// </summary>
    public static String ErrorCodeFromNative(int code) {
        switch ((NativeErrorCodes)code) {

            case NativeErrorCodes.UNKNOWN_ERROR:
                return CraftARError.INTERNAL_ERROR;
    
            case NativeErrorCodes.INTERNAL_ERROR:
                return CraftARError.INTERNAL_ERROR;

            case NativeErrorCodes.SEARCH_ERROR_IMAGE_NO_DETAILS:
                return CraftARError.SEARCH_ERROR_IMAGE_NO_DETAILS;

            case NativeErrorCodes.SEARCH_ERROR_IMAGE_HAS_TRANSPARENCY:
                return CraftARError.SEARCH_ERROR_IMAGE_HAS_TRANSPARENCY;

            case NativeErrorCodes.SEARCH_ERROR_IMAGE_TOO_SMALL:
                return CraftARError.SEARCH_ERROR_IMAGE_TOO_SMALL;

            case NativeErrorCodes.SEARCH_ERROR_READING_FILE:
                return CraftARError.SEARCH_ERROR_READING_FILE;

            case NativeErrorCodes.CRAFTAR_ITEM_AR_ALREADY_ADDED:
                return CraftARError.AR_ITEM_ERROR;

            case NativeErrorCodes.CRAFTAR_ITEM_AR_ERROR_UNKNOWN:
                return CraftARError.AR_ITEM_ERROR;

            case NativeErrorCodes.CRAFTAR_ITEM_AR_ERROR_INTERNAL:
                return CraftARError.AR_ITEM_ERROR;

            case NativeErrorCodes.CRAFTAR_ITEM_AR_ERROR_INVALID_DATA:
                return CraftARError.AR_ITEM_ERROR;

            case NativeErrorCodes.CRAFTAR_ITEM_AR_ERROR_DATA_GENERATING:
                return CraftARError.AR_ITEM_ERROR;

            case NativeErrorCodes.CRAFTAR_ITEM_AR_ERROR_WRONG_LICENSE:
                return CraftARError.AR_ITEM_ERROR;

            case NativeErrorCodes.CRAFTAR_SDK_VERSION_APP_ID_NOT_FOUND:
                return CraftARError.AR_ITEM_ERROR;
                
            case NativeErrorCodes.CRAFTAR_MISSING_TOKEN:
                return CraftARError.TOKEN_IS_INVALID;
                
            case NativeErrorCodes.CRAFTAR_WRONG_TOKEN_FORMAT:
                return CraftARError.TOKEN_IS_INVALID;
                
            case NativeErrorCodes.CRAFTAR_INVALID_TOKEN:
                return CraftARError.TOKEN_IS_INVALID;
    
            default:
                return CraftARError.INTERNAL_ERROR;
        }
    }
}
