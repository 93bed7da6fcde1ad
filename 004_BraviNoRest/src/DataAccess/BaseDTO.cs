/*
 * Base data-transfer object carrying a row ID and audit fields: who created and updated the row,
 * and when. Each public property reads and writes an internal field, which code in the same
 * assembly can also set directly.
 */
using System;
using Microsoft.FSharp.Core;
using BraviNo.Core.DataAccess;

namespace BraviNo.Rest.DataAccess
{
    [Serializable]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public class BaseDTO : IDataTransferObject
    {
        internal int Id;
        internal string createdBy;
        internal DateTime createdDate;
        internal string updatedBy;

        internal DateTime updatedDate;

        /// <summary>
        /// The property is named ID and its backing field is Id.
        /// </summary>
        public int ID { get { return Id; } set { Id = value; } }
        public string CreatedBy { get { return createdBy; } set { createdBy = value; } }
        public DateTime CreatedDate { get { return createdDate; } set { createdDate = value; } }
        public string UpdatedBy { get { return updatedBy; } set { updatedBy = value; } }
        public DateTime UpdatedDate { get { return updatedDate; } set { updatedDate = value; } }
    }
}
