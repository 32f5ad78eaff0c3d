/// <summary>Outcome of a lookup such as the country code request.</summary>
public enum NETWORK_ERROR_CODE
{
    NETWORK_ERROR_NONE = 0,
    SUCCESS = 0,
    EMPTY_RESPONSE,
    RESULT_FAILED,
    JSON_PARSING_FAILED,
    ERROR,
}
