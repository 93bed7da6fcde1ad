using System;
using Microsoft.FSharp.Core;
using BraviNo.Core.DataAccess;

namespace BraviNo.Rest.DataAccess
{
    /// <summary>
    /// Common audit columns for every table DTO.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public class BaseDTO : IDataTransferObject
    {
        internal int Id;
        internal string createdBy;
        internal DateTime createdDate;
        internal string updatedBy;

        internal DateTime updatedDate;
    }
}
