/*
 * Defines the JSON body of one analytics event and maps each property to its wire field name. Id,
 * timestamp, appid and eventname are marked Required. A null EventProperties is left out of the
 * JSON instead of being sent as null.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace TortaRex.Api.Schemas
{
	public class AnalyticsDataModel
	{
		[JsonProperty(PropertyName = "id"), Required]
		public string Id { get; set; }

		[JsonProperty(PropertyName = "timestamp"), Required]
		public DateTime Timestamp { get; set; }

		[JsonProperty(PropertyName = "appid"), Required]
		public string AppId { get; set; }

		[JsonProperty(PropertyName = "eventname"), Required]
		public string EventName { get; set; }

		[JsonProperty(PropertyName = "eventproperties", NullValueHandling = NullValueHandling.Ignore)]
		public Dictionary<string, string> EventProperties { get; set; }

		/// <summary>
		/// AnalyticsClient.PostEvent fills this from its userId argument.
		/// </summary>
		[JsonProperty(PropertyName = "deviceId")]
		public string DeviceId { get; set; }

		[JsonProperty(PropertyName = "platform")]
		public string Platform { get; set; }

		[JsonProperty(PropertyName = "appUserId")]
		public string AppUserId { get; set; }
	}
}
