/*
 * Abstract base giving inheriting entities a string id field marked with the Sqo UniqueConstraint
 * attribute.
 */
using Sqo.Attributes;

namespace Syranex.Core.Entities
{
    public abstract class ADbObject
    {
        [Sqo.Attributes.UniqueConstraint]
        public string id;
       
    }
}
