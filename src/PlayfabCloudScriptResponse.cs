using PlayFab.Json;

/// <summary>
/// The envelope that the cloud-script functions answer with: a result, or an error with its code.
/// </summary>
public class PlayfabCloudScriptResponse
{
    public class CloudScriptError
    {
        public string ErrorCode;
    }

    public readonly CloudScriptError Error;
    public readonly JsonObject Result;

    public PlayfabCloudScriptResponse(JsonObject body)
    {
        object error;
        if (body.TryGetValue("error", out error) && error != null)
        {
            var errorJson = (JsonObject) error;
            object code;
            Error = new CloudScriptError
            {
                ErrorCode = errorJson.TryGetValue("code", out code) ? (string) code : "Unknown"
            };
            return;
        }

        object result;
        Result = body.TryGetValue("result", out result) ? (JsonObject) result : new JsonObject();
    }
}
