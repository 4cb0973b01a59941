/*
 * Sends each clan operation through one PlayFab cloud script function and hands the outcome back
 * through callbacks. Each public method passes a fixed handler name, an operation name and an
 * anonymous argument object to DoCloudScript. DoCloudScript sends the request and turns both a
 * cloud script result and a PlayFab call failure into a CloudScriptExecutionResult. The wrapper
 * then logs that result. If no error is present, it deserializes the returned JSON string into
 * ClanRequest or UserClanState; otherwise it passes null to its callback. All calls are
 * asynchronous, so results arrive only through the callbacks.
 */
using PlayFab;
using PlayFab.Json;
using PlayFab.ClientModels;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Clans{
	public static class ClanAPI {
		/// <summary>
		/// Holds the result of DoCloudScript for both outcomes. On a PlayFab failure, Error is
		/// built from the PlayFab error, FunctionReturns is null and Logs keeps its empty list. On
		/// success, the fields mirror the cloud script result, whose Error is set when the script
		/// itself failed.
		/// </summary>
		public class CloudScriptExecutionResult {
			public object FunctionReturns;
			public ScriptExecutionError Error;
			public ExecuteCloudScriptRequest Request;
			public List<LogStatement> Logs = new List<LogStatement>();

			/// <summary>
			/// Builds a debug text by appending each log message after a newline. Either the
			/// serialized return value or the error's code, message and details text comes before
			/// that log text.
			/// </summary>
			public override string ToString () {
				string log = string.Empty;
				Logs.ForEach (delegate(LogStatement x) {
					log += "\n" + x.Message;
				});

				if (Error == null)
					return JsonWrapper.SerializeObject (FunctionReturns) + "\n" + log;
				return string.Format ("{0}\n{1}\n{2}\n{3}", Error.Error, Error.Message, Error.StackTrace, log);
			}
		}

		/// <summary>
		/// Creates new clan.
		/// </summary>
		public static void CreateClan (string clanTag, string clanTitle, System.Action<ClanRequest> callback) {
			// The argument object reaches the server as a JSON string. For example, tag "ABC" and
			// title "Foo" become the parameter {"clanTag":"ABC","clanTitle":"Foo"} with methodName
			// "create".
			DoCloudScript ("clan", "create", new {clanTag = clanTag, clanTitle = clanTitle}, delegate(CloudScriptExecutionResult result) {
				Debug.Log (result.ToString ());
				if (result.Error == null) {
					// FunctionReturns must be a string holding JSON, because the explicit cast
					// throws InvalidCastException for any other object. Every wrapper below uses
					// the same pattern.
					callback (JsonWrapper.DeserializeObject<ClanRequest>((string)result.FunctionReturns));
				} else {
					Debug.LogWarning ("removing clan failed" + result.ToString());
					// Script errors and PlayFab call failures both end here, so a null argument is
					// the only failure signal callers get. The error details are only logged.
					callback (null);
				}
			});
		}

		/// <summary>
		/// Joins clan.
		/// </summary>
		public static void JoinClan (string clanTag, System.Action<ClanRequest> callback) {
			DoCloudScript ("clan", "join", new {clanTag = clanTag}, delegate(CloudScriptExecutionResult result) {
				Debug.Log (result.ToString ());
				if (result.Error == null) {
					callback (JsonWrapper.DeserializeObject<ClanRequest>((string)result.FunctionReturns));
				} else {
					Debug.LogWarning ("joining clan failed" + result.ToString());
					callback (null);
				}
			});
		}

		/// <summary>
		/// Leaves clan.
		/// </summary>
		public static void LeaveClan (System.Action<ClanRequest> callback) {
			// An empty anonymous object serializes to {}, so this operation sends no client-side
			// parameters.
			DoCloudScript ("clan", "leave", new {}, delegate(CloudScriptExecutionResult result) {
				Debug.Log (result.ToString ());
				if (result.Error == null) {
					callback (JsonWrapper.DeserializeObject<ClanRequest>((string)result.FunctionReturns));
				} else {
					Debug.LogWarning ("leaving clan failed" + result.ToString());
					callback (null);
				}
			});
		}

		/// <summary>
		/// Adds user to clan.
		/// </summary>
		public static void AddToClan (string userId, System.Action<ClanRequest> callback) {
			// Operations that target another user send its id under the key playFabId, not
			// clanTag.
			DoCloudScript ("clan", "add", new {playFabId = userId}, delegate(CloudScriptExecutionResult result) {
				Debug.Log (result.ToString ());
				if (result.Error == null) {
					callback (JsonWrapper.DeserializeObject<ClanRequest>((string)result.FunctionReturns));
				} else {
					Debug.LogWarning ("leaving clan failed" + result.ToString());
					callback (null);
				}
			});
		}

		/// <summary>
		/// Kicks user from clan.
		/// </summary>
		public static void KickFromClan (string userId, System.Action<ClanRequest> callback) {
			DoCloudScript ("clan", "kick", new {playFabId = userId}, delegate(CloudScriptExecutionResult result) {
				Debug.Log (result.ToString ());
				if (result.Error == null) {
					callback (JsonWrapper.DeserializeObject<ClanRequest>((string)result.FunctionReturns));
				} else {
					Debug.LogWarning ("leaving clan failed" + result.ToString());
					callback (null);
				}
			});
		}

		/// <summary>
		/// Change user's clan status
		/// </summary>
		public static void ChangeCL (string userId, System.Action<ClanRequest> callback) {
			DoCloudScript ("clan", "changeCL", new {playFabId = userId}, delegate(CloudScriptExecutionResult result) {
				Debug.Log (result.ToString ());
				if (result.Error == null) {
					callback (JsonWrapper.DeserializeObject<ClanRequest>((string)result.FunctionReturns));
				} else {
					Debug.LogWarning ("changing CL failed" + result.ToString());
					callback (null);
				}
			});
		}

		/// <summary>
		/// Destroys clan.
		/// </summary>
		public static void DeleteClan (System.Action<ClanRequest> callback) {
			DoCloudScript ("clan", "remove", new {}, delegate(CloudScriptExecutionResult result) {
				Debug.Log (result.ToString ());
				if (result.Error == null) {
					callback (JsonWrapper.DeserializeObject<ClanRequest>((string)result.FunctionReturns));
				} else {
					Debug.LogWarning ("removing clan failed" + result.ToString());
					callback (null);
				}
			});
		}

		/// <summary>
		/// Gets clan data.
		/// </summary>
		public static void GetClanInfo (string clanTag, System.Action<ClanRequest> callback) {
			DoCloudScript ("clan", "get", new {clanTag = clanTag}, delegate(CloudScriptExecutionResult result) {
				Debug.Log (result.ToString ());
				if (result.Error == null) {
					callback (JsonWrapper.DeserializeObject<ClanRequest>((string)result.FunctionReturns));
				} else {
					Debug.LogWarning ("getting clan data failed" + result.ToString());
					callback (null);
				}
			});
		}

		/// <summary>
		/// Gets user's clan state.
		/// </summary>
		public static void GetUserClanInfo (string playfabId, System.Action<UserClanState> callback) {
			// This method and AddScore deserialize into UserClanState rather than ClanRequest, so
			// their callbacks receive the membership flags along with the clan data.
			DoCloudScript ("clan", "getClanInfo", new {playFabId = playfabId}, delegate(CloudScriptExecutionResult result) {
				Debug.Log (result.ToString ());
				if (result.Error == null) {
					callback (JsonWrapper.DeserializeObject<UserClanState>((string)result.FunctionReturns));
				} else {
					Debug.LogWarning ("getting user clan state failed" + result.ToString());
					callback (null);
				}
			});
		}

		/// <summary>
		/// Donate points to clan bank.
		/// </summary>
		public static void Donate (int donateAmount, System.Action<ClanRequest> callback) {
			DoCloudScript ("clan", "donate", new {donateAmount = donateAmount}, delegate(CloudScriptExecutionResult result) {
				Debug.Log (result.ToString ());
				if (result.Error == null) {
					callback (JsonWrapper.DeserializeObject<ClanRequest>((string)result.FunctionReturns));
				} else {
					Debug.LogWarning ("donation failed "+result.ToString());
					callback (null);
				}
			});
		}

		/// <summary>
		/// Adds score to clan's represetantion score
		/// </summary>
		public static void AddScore (float addScore, System.Action<UserClanState> callback) {
			DoCloudScript ("clan", "addScore", new {score = addScore}, delegate(CloudScriptExecutionResult result) {
				Debug.Log (result.ToString ());
				if (result.Error == null) {
					callback (JsonWrapper.DeserializeObject<UserClanState>((string)result.FunctionReturns));
				} else {
					Debug.LogWarning ("adding score failed "+result.ToString());
					callback (null);
				}
			});
		}

		/// <summary>
		/// Levels up clan.
		/// </summary>
		public static void LevelUp (System.Action<ClanRequest> callback) {
			DoCloudScript ("clan", "levelUp", new {}, delegate(CloudScriptExecutionResult result) {
				Debug.Log (result.ToString ());
				if (result.Error == null) {
					callback (JsonWrapper.DeserializeObject<ClanRequest>((string)result.FunctionReturns));
				} else {
					Debug.LogWarning ("leveling up failed "+result.ToString());
					callback (null);
				}
			});
		}

		/// <summary>
		/// Sends every clan operation to the single cloud function "ScriptHandler", which is routed
		/// by handlerName and methodName. The argument is serialized here, so the server gets it as
		/// a JSON string nested inside FunctionParameter rather than as an object.
		/// </summary>
		public static void DoCloudScript(string handlerName, string methodName, object argument, System.Action<CloudScriptExecutionResult> callback) {
			ExecuteCloudScriptRequest request = new ExecuteCloudScriptRequest {
				FunctionName = "ScriptHandler",
				FunctionParameter = new {
					handlerName = handlerName,
					methodName = methodName,
					parameter = JsonWrapper.SerializeObject(argument)
				}
			};

			// The first delegate runs whenever the call reached the cloud script, even if the
			// script failed. The second delegate runs when PlayFab itself rejected the call.
			PlayFabClientAPI.ExecuteCloudScript(request, delegate(ExecuteCloudScriptResult result) {
				// With a null callback, the result is dropped. The sent request is attached so
				// callers can see what produced the result.
				if(callback != null) callback(new CloudScriptExecutionResult {
					Error = result.Error,
					Logs = result.Logs,
					FunctionReturns = result.FunctionResult,
					Request = request
				});
            }, delegate(PlayFabError error)
            {
                if (callback != null)
                {
                    // Flattens ErrorDetails into one text stored as StackTrace. For details
                    // {"clanTag": ["Too long"]} it yields "[clanTag] => {", a tab, "Too long", a
                    // newline, then "]" and a newline. If ErrorDetails is null, the text stays
                    // empty.
                    string errors = string.Empty;
                    if (error.ErrorDetails != null)
                    {
                        foreach (KeyValuePair<string, List<string>> keyValue in error.ErrorDetails)
                        {
                            errors += "[" + keyValue.Key + "] => {";
                            keyValue.Value.ForEach(delegate(string x)
                            {
                                errors += "\t" + x + "\n";
                            });
                            errors += "]\n";
                        }
                    }
                    // Wraps the PlayFab failure as a ScriptExecutionError, so callers check one
                    // Error field for either kind of failure.
                    callback(new CloudScriptExecutionResult {
                        Error = new ScriptExecutionError {
                            Error = error.Error.ToString(),
                            Message = error.ErrorMessage,
                            StackTrace = errors
                        },
                        FunctionReturns = null,
                        Request = request
                    });
                }
            });
		}
	}
}
