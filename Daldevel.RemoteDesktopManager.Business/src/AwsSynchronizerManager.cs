/*
 * Reads the running EC2 instances of one region and turns them into AwsInstance records whose
 * values feed custom text templates. The caller puts the region and the access key pair in
 * AwsApiCallInfo. GetRunningInstancesWrapped pages through DescribeInstances with a running-state
 * filter and converts each instance with ToAwsInstance. It reports service errors through the
 * execution context and an AwsErrorInfo out value instead of throwing them. ResolveAWSVariables
 * then substitutes the $...$ placeholders in a text with one instance's values.
 */
using System.Collections.Generic;
using System.Linq;
using Amazon;
using Amazon.EC2;
using Amazon.EC2.Model;
using Amazon.Runtime;
using Daldevel.RemoteDesktopManager.Business.Synchronizers;

namespace Daldevel.RemoteDesktopManager.Business.Aws
{
    public class AwsApiCallInfo
    {
        public RegionEndpoint Endpoint { get; set; }
        public string AccessKeyId { get; set; }
        public string SecretAccessKey { get; set; }
    }

    public class AwsErrorInfo
    {
        public string ErrorCode { get; set; }
        public string Message { get; set; }
    }

    /// <summary>
    /// The value an import setting takes from an instance; Default takes the synchronizer's default.
    /// </summary>
    public enum AwsFieldImportSettings
    {
        Default,
        Name,
        InstanceId,
        Platform,
        InstanceType,
        Status,
        SecurityGroup,
        KeyName,
        PublicDns,
        PrivateDns,
        PublicIp,
        PrivateIp,
        Tags,
        Custom
    }

    public static class SupportedAwsPlateforms
    {
        public const string Linux = "linux";
    }

    public class AwsInstance
    {
        public string Name { get; set; }
        public string InstanceId { get; set; }

        /// <summary>
        /// As EC2 gives it: "windows", or null for Linux.
        /// </summary>
        public string Platform { get; set; }
        public string InstanceType { get; set; }
        public string StateName { get; set; }
        public string GroupId { get; set; }
        public string KeyName { get; set; }
        public string PublicDnsName { get; set; }
        public string PrivateDnsName { get; set; }
        public string IpAddress { get; set; }
        public string PrivateIpAddress { get; set; }

        /// <summary>
        /// The tag values joined by ", ".
        /// </summary>
        public string Tags { get; set; }
        /// <summary>
        /// Falls back to the public DNS name when the Name tag is missing or empty. That fallback
        /// may itself be null or empty.
        /// </summary>
        public string NameOrDnsName => string.IsNullOrEmpty(Name) ? PublicDnsName : Name;
    }

    public class AwsSynchronizerManager
    {
        readonly IEC2SynchronizerExecutionContext context;

        public AwsSynchronizerManager(IEC2SynchronizerExecutionContext context)
        {
            this.context = context;
        }

        /// <summary>
        /// Lists the running instances, every page; an error that AWS returns is logged and handed back
        /// in errorInfo with the instances read so far.
        /// </summary>
        public List<AwsInstance> GetRunningInstancesWrapped(AwsApiCallInfo callInfo, out AwsErrorInfo errorInfo)
        {
            // This is set first, so a run that catches no service error hands back null.
            errorInfo = null;
            // The SDK refuses a missing region only where no endpoint is set; it is refused here too.
            if (callInfo.Endpoint == null)
            {
                throw new AmazonClientException("No RegionEndpoint configured");
            }
            var instances = new List<AwsInstance>();
            // The client is disposed when the method returns, after the last page has been read or
            // the error has been caught.
            using var client = new AmazonEC2Client(new BasicAWSCredentials(callInfo.AccessKeyId, callInfo.SecretAccessKey), callInfo.Endpoint);
            // Only running instances are requested. The filter stays on the same request object
            // for every later page, and only NextToken changes.
            var request = new DescribeInstancesRequest { Filters = new List<Filter> { new Filter("instance-state-name", new List<string> { "running" }) } };

            try
            {
                do
                {
                    // Blocks on the async SDK call because this method is synchronous.
                    var response = client.DescribeInstancesAsync(request).GetAwaiter().GetResult();
                    // Null reservation or instance lists count as empty, so a page without them
                    // adds nothing.
                    instances.AddRange((response.Reservations ?? new()).SelectMany(r => r.Instances ?? new()).Select(ToAwsInstance));
                    // Copying the token to the request makes the next pass fetch the following
                    // page. A null or empty token ends the loop, so a single-page result costs
                    // exactly one call.
                    request.NextToken = response.NextToken;
                }
                while (!string.IsNullOrEmpty(request.NextToken));
            }
            catch (AmazonServiceException ex)
            {
                // Only AmazonServiceException is caught here. Any other exception type propagates
                // to the caller.
                context.LogSilentError(ex);
                // Instances from the pages read before the error stay in the returned list.
                errorInfo = new AwsErrorInfo { ErrorCode = ex.ErrorCode, Message = ex.Message };
            }

            return instances;
        }

        static AwsInstance ToAwsInstance(Instance instance)
        {
            // A missing tag list is treated as empty, so Name ends up null and Tags ends up an
            // empty string.
            var tags = instance.Tags ?? new();
            // SDK enum-like values are read through .Value with null checks. GroupId takes only
            // the first security group.
            return new AwsInstance
            {
                Name = tags.FirstOrDefault(t => t.Key == "Name")?.Value,
                InstanceId = instance.InstanceId,
                Platform = instance.Platform?.Value,
                InstanceType = instance.InstanceType?.Value,
                StateName = instance.State?.Name?.Value,
                GroupId = instance.SecurityGroups?.FirstOrDefault()?.GroupId,
                KeyName = instance.KeyName,
                PublicDnsName = instance.PublicDnsName,
                PrivateDnsName = instance.PrivateDnsName,
                IpAddress = instance.PublicIpAddress,
                PrivateIpAddress = instance.PrivateIpAddress,
                Tags = string.Join(", ", tags.Select(t => t.Value))
            };
        }

        /// <summary>
        /// Replaces each variable of the custom text ($NAME$, $INSTANCE_ID$ ...) with the instance's value.
        /// </summary>
        public static string ResolveAWSVariables(AwsInstance instance, string text)
        {
            // The keys include the dollar signs, so only the exact tokens are replaced, and
            // matching is case-sensitive.
            var variables = new Dictionary<string, string>
            {
                ["$NAME$"] = instance.Name,
                ["$INSTANCE_ID$"] = instance.InstanceId,
                ["$PLATFORM$"] = instance.Platform,
                ["$INSTANCE_TYPE$"] = instance.InstanceType,
                ["$STATUS$"] = instance.StateName,
                ["$SECURITY_GROUP$"] = instance.GroupId,
                ["$KEY_NAME$"] = instance.KeyName,
                ["$PUBLIC_DNS$"] = instance.PublicDnsName,
                ["$PRIVATE_DNS$"] = instance.PrivateDnsName,
                ["$PUBLIC_IP$"] = instance.IpAddress,
                ["$PRIVATE_IP$"] = instance.PrivateIpAddress,
                ["$TAGS$"] = instance.Tags
            };
            return variables.Aggregate(text, (result, variable) => result?.Replace(variable.Key, variable.Value ?? string.Empty));
        }
    }
}
