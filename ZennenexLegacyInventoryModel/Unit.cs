/*
 * Maps a unit of measure to the UNITS table, together with the items and unit relations that refer
 * to it.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Zennenex.LegacyInventory.Model
{
    [Table("UNITS")]
    public class Unit
    {
        /// <summary>
        /// All four collections are created here so they are not null on a new unit. Item and
        /// UnitRelation each appear twice, once on the primary side and once on the secondary side.
        /// </summary>
        public Unit()
        {
            PrimaryItems = new HashSet<Item>();
            SecondaryItems = new HashSet<Item>();
            SecondaryUnitRelations = new HashSet<UnitRelation>();
            PrimaryUnitRelations = new HashSet<UnitRelation>();
        }

        [Column("UNIT_ID")]
        [Key]
        public int Id { get; set; }

        /// <summary>
        /// Validation rejects a name longer than 50 characters.
        /// </summary>
        [StringLength(50)]
        [Column("UNIT_NAME_VC")]
        public string Name { get; set; }

        public int? BranchId { get; set; }

        public int? BranchEntityId { get; set; }

        public bool? IsDefinedOnServer { get; set; }

        public virtual ICollection<Item> PrimaryItems { get; set; }

        public virtual ICollection<Item> SecondaryItems { get; set; }

        public virtual ICollection<UnitRelation> SecondaryUnitRelations { get; set; }

        public virtual ICollection<UnitRelation> PrimaryUnitRelations { get; set; }
    }
}
