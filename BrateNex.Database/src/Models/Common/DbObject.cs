/*
 * Base type that gives each derived record a Guid Id, generated on construction.
 */
using System;

namespace BrateNex.Database.Models.Common
{
    public class DbObject
    {
        public Guid Id { get; set; } = Guid.NewGuid();
    }
}
