// Stand-in for ServiceStack.Interfaces (not served by NuGet): the DTO-side attributes and interfaces,
// written from the callers (request/response DTOs of the web service model).
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace ServiceStack
{
    public interface IReturn { }
    public interface IReturn<T> : IReturn { }
    public interface IReturnVoid : IReturn { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public class RouteAttribute : Attribute
    {
        public RouteAttribute(string path) : this(path, null) { }
        public RouteAttribute(string path, string verbs)
        {
            Path = path;
            Verbs = verbs;
        }
        public string Path { get; set; }
        public string Verbs { get; set; }
        public string Summary { get; set; }
        public string Notes { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Enum, AllowMultiple = false)]
    public class ApiAttribute : Attribute
    {
        public ApiAttribute() { }
        public ApiAttribute(string description) { Description = description; }
        public string Description { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
    public class ApiMemberAttribute : Attribute
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string DataType { get; set; }
        public string ParameterType { get; set; }
        public bool IsRequired { get; set; }
        public bool AllowMultiple { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
    public class ApiAllowableValuesAttribute : Attribute
    {
        public ApiAllowableValuesAttribute(int min, int max)
        {
            Type = "RANGE";
            Min = min;
            Max = max;
        }
        public ApiAllowableValuesAttribute(string name, Type enumType)
        {
            Type = "LIST";
            Name = name;
            Values = enumType.IsEnum ? Enum.GetNames(enumType) : null;
        }
        public string Name { get; set; }
        public string Type { get; set; }
        public int? Min { get; set; }
        public int? Max { get; set; }
        public string[] Values { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = true)]
    public class ApiResponseAttribute : Attribute
    {
        public ApiResponseAttribute() { }
        public ApiResponseAttribute(int statusCode, string description)
        {
            StatusCode = statusCode;
            Description = description;
        }
        public int StatusCode { get; set; }
        public string Description { get; set; }
    }

    [Flags]
    public enum Feature : long
    {
        None = 0,
        All = int.MaxValue,
        Soap = 1 << 0,
        Metadata = 1 << 1,
        Json = 1 << 2,
        Xml = 1 << 3,
        Jsv = 1 << 4,
        Csv = 1 << 5,
        Html = 1 << 6,
        Soap11 = 1 << 7,
        Soap12 = 1 << 8,
    }

    [Flags]
    public enum RequestAttributes : long
    {
        None = 0,
        Any = AnyNetworkAccessType | AnySecurityMode | AnyHttpMethod | AnyCallStyle | AnyFormat,
        AnyNetworkAccessType = External | LocalSubnet | Localhost | InProcess,
        AnySecurityMode = Secure | InSecure,
        AnyHttpMethod = HttpHead | HttpGet | HttpPost | HttpPut | HttpDelete | HttpPatch | HttpOptions | HttpOther,
        AnyCallStyle = OneWay | Reply,
        AnyFormat = Json | Xml | Jsv | Csv | Html | FormatOther,
        Localhost = 1 << 0,
        LocalSubnet = 1 << 1,
        External = 1 << 2,
        Secure = 1 << 3,
        InSecure = 1 << 4,
        HttpHead = 1 << 5,
        HttpGet = 1 << 6,
        HttpPost = 1 << 7,
        HttpPut = 1 << 8,
        HttpDelete = 1 << 9,
        HttpPatch = 1 << 10,
        HttpOptions = 1 << 11,
        HttpOther = 1 << 12,
        OneWay = 1 << 13,
        Reply = 1 << 14,
        Json = 1 << 15,
        Xml = 1 << 16,
        Jsv = 1 << 17,
        Csv = 1 << 18,
        Html = 1 << 19,
        FormatOther = 1 << 20,
        InProcess = 1 << 21,
    }

    /// <summary>Restricts who may call or see a service; VisibilityTo = None hides it from metadata.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = true)]
    public class RestrictAttribute : Attribute
    {
        public RestrictAttribute() { }
        public RestrictAttribute(params RequestAttributes[] restrictAccessTo)
        {
            // Property initializers run before this body, so each flag is ORed into Any, which
            // already holds every defined bit, and AccessTo stays Any. In ServiceStack this
            // constructor instead narrows access and visibility to the given flags.
            foreach (var a in restrictAccessTo) AccessTo |= a;
        }
        public RequestAttributes AccessTo { get; set; } = RequestAttributes.Any;
        public RequestAttributes VisibilityTo { get; set; } = RequestAttributes.Any;
        /// <summary>
        /// InternalOnly, LocalhostOnly and ExternalOnly are plain flags here and change neither
        /// AccessTo nor VisibilityTo, whereas in ServiceStack setting one narrows both to that
        /// network scope.
        /// </summary>
        public bool InternalOnly { get; set; }
        public bool LocalhostOnly { get; set; }
        public bool ExternalOnly { get; set; }
    }

    /// <summary>Asks the host to gzip the response when the client accepts it.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false)]
    public class CompressResponseAttribute : Attribute { }

    [DataContract]
    public class ResponseError
    {
        [DataMember(Order = 1)] public string ErrorCode { get; set; }
        [DataMember(Order = 2)] public string FieldName { get; set; }
        [DataMember(Order = 3)] public string Message { get; set; }
        [DataMember(Order = 4)] public Dictionary<string, string> Meta { get; set; }
    }

    [DataContract]
    public class ResponseStatus
    {
        public ResponseStatus() { }
        public ResponseStatus(string errorCode) { ErrorCode = errorCode; }
        public ResponseStatus(string errorCode, string message) : this(errorCode) { Message = message; }

        [DataMember(Order = 1)] public string ErrorCode { get; set; }
        [DataMember(Order = 2)] public string Message { get; set; }
        [DataMember(Order = 3)] public string StackTrace { get; set; }
        [DataMember(Order = 4)] public List<ResponseError> Errors { get; set; }
        [DataMember(Order = 5)] public Dictionary<string, string> Meta { get; set; }
    }

    public interface IHasResponseStatus
    {
        ResponseStatus ResponseStatus { get; set; }
    }
}

namespace ServiceStack.DataAnnotations
{
    /// <summary>Marks a DTO to leave out of the given features (metadata, SOAP…).</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class ExcludeAttribute : Attribute
    {
        public ExcludeAttribute(Feature feature) { Feature = feature; }
        public Feature Feature { get; set; }
    }
}
