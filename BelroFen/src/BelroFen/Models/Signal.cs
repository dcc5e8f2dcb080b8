/*
 * Signal point definition stored in SQLite. Its extra fields are held as child rows, and a helper
 * builds a copy without them.
 */
using System.Collections.Generic;
using System.Linq;
using SQLite;
using SMFramework.Entities;
using SQLiteNetExtensions.Attributes;

namespace BelroFen.Models
{
    /// <summary>
    /// Clase definition for Signal
    /// </summary>
    public class Signal : IEntity
    {
        /// <summary>
        /// SQLite assigns this key on insert.
        /// </summary>
        [AutoIncrement, PrimaryKey]
        public int IdAutoIncrement { get; set; }
        public string PID { get; set; }
        public string Descripcion { get; set; }
        public int TipoPunto { get; set; }
        public string Comentarios { get; set; }
        public string Origen { get; set; }
        public string unidades { get; set; }
        public int MaxDecimales { get; set; }
        public string FormatoDato { get; set; }
        public string ExtendedConfig { get; set; }
        public string DefaultStatistical { get; set; }
        /// <summary>
        /// Through SQLiteNetExtensions, cascade-aware reads, inserts and deletes of the signal
        /// carry these PuntoCampoExtra children with it.
        /// </summary>
        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<PuntoCampoExtra> CamposExtra { get; set; }
        public int Id_Agrupacion { get; set; }

        /// <summary>
        /// Both duplicate flags are Ignore and exist only at runtime.
        /// </summary>
        [Ignore]
        public bool isDuplicated { get; set; }

        [Ignore]
        public bool isLastTimeDuplicated { get; set; }

        public int? idHierarchyFather { get; set; }

        public int? idAssetFather { get; set; }

        /// <summary>
        /// Copies the scalar columns, including IdAutoIncrement, so the copy carries the same key
        /// as the source. CamposExtra is null and isDuplicated is false. isLastTimeDuplicated,
        /// idHierarchyFather and idAssetFather keep their defaults of false, null and null. A null
        /// s throws NullReferenceException.
        /// </summary>
        public static Signal DeepCopySignal(Signal s)
        {
            return new Signal
            {
                CamposExtra = null,
                Comentarios = s.Comentarios,
                Descripcion = s.Descripcion,
                ExtendedConfig = s.ExtendedConfig,
                FormatoDato = s.FormatoDato,
                IdAutoIncrement = s.IdAutoIncrement,
                Id_Agrupacion = s.Id_Agrupacion,
                MaxDecimales = s.MaxDecimales,
                Origen = s.Origen,
                PID = s.PID,
                TipoPunto = s.TipoPunto,
                unidades = s.unidades,
                DefaultStatistical = s.DefaultStatistical,
                isDuplicated = false
            };
        }
    }
}
