/*
 * Error value made of a code string and a free-text message. The static fields hold the code
 * strings that CommonsIOS returns and that callers compare with Equals.
 */
using System;
using UnityEngine;

public class CraftARError
{
    public static String INTERNAL_ERROR = "INTERNAL_ERROR";
    /// <summary>
    /// The stored text differs from the field name. Anything that matches on the raw string has to
    /// use "ADD_ITEM_ERROR".
    /// </summary>
    public static String AR_ITEM_ERROR = "ADD_ITEM_ERROR";
    public static String AR_ITEM_ALREADY_ADDED = "ITEM_ALREADY_ADDED";
    public static String NETWORK_ERROR = "NETWORK_ERROR";
    public static String TOKEN_IS_INVALID = "INVALID_TOKEN";
    public static String SEARCH_ERROR  = "SEARCH_ERROR";
    public static String SEARCH_ERROR_IMAGE_NO_DETAILS  = "SEARCH_ERROR_IMAGE_NO_DETAILS";
    public static String SEARCH_ERROR_IMAGE_HAS_TRANSPARENCY  = "SEARCH_ERROR_IMAGE_HAS_TRANSPARENCY";
    public static String SEARCH_ERROR_IMAGE_TOO_SMALL  = "SEARCH_ERROR_IMAGE_TOO_SMALL";
    public static String SEARCH_ERROR_IMAGE_TOO_LARGE  = "SEARCH_ERROR_IMAGE_TOO_LARGE";
    public static String SEARCH_ERROR_READING_FILE  = "SEARCH_ERROR_READING_FILE";

    /// <summary>
    /// Expected to hold one of the static code strings above. The constructor does not check this.
    /// </summary>
    public String errorCode;
    public String errorMessage;

    public CraftARError(String errorCode, String errorMessage)
    {
        this.errorCode = errorCode;
        this.errorMessage = errorMessage;
    }
}
