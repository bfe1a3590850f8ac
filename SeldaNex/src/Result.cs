using System.Collections.Generic;

namespace SeldaNex
{
    /// <summary>
    /// the outcome of a call
    /// </summary>
    public enum ResultCode
    {
        SUCCESS, EXCEPTION, LOAD_FAILED, ALREADY_LOADED, ASSEMBLY_NOT_FOUND, TYPE_NOT_FOUND, AMBIGIOUS_TYPE,
        MEMBER_NOT_FOUND, INVALID_TYPE, SIGNATURE_NOT_SUPPLIED, NO_SIGNATURE_MATCH, AMBIGIOUS_SIGNATURE_MATCH,
        COMPILE_ERROR
    }

    /// <summary>
    /// the result of a call, sent back in every Reply
    /// </summary>
    public class Result
    {
        public ResultCode code;

        public string description;

        /// <summary>
        /// the compiler's messages, set only with COMPILE_ERROR
        /// </summary>
        public List<string> compileErrors;

        public Result()
        {
        }

        public Result(ResultCode code)
        {
            this.code = code;
        }

        public Result(ResultCode code, string description)
        {
            this.code = code;
            this.description = description;
        }
    }
}
