using Newtonsoft.Json;

namespace NorraTo.Infrastructure.SynapseServiceClient.Models
{
	/// <summary>
	/// Макет
	/// </summary>
	public class Layout
	{
		/// <summary>
		/// Макет
		/// </summary>
		public Layout() { }
        /// <summary>
        /// Макет
        /// </summary>
        /// <param name="info"> Основная информация</param>
        /// <param name="btnFieldColumns"> Количество кнопочных столбцов</param>
        /// <param name="btnFieldRows"> Количество кнопочных рядов</param>
        /// <param name="vuFieldColumns"> Количество ВУ-полей в одном ряду</param>
        /// <param name="vuFieldRows"> Количество ВУ-рядов</param>
        /// <param name="vuFieldTotal"> Количество ВУ-полей</param>
        /// <param name="abonentIds"> Массив кнопочных абонентов</param>
        /// <param name="vuAbonentIds"> Массив абонентов ВУ</param>
        /// <param name="enableButtonField"> Видимость кнопочного поля</param>
        /// <param name="enableControlField"> Видимость поля регулирования</param>
        /// <param name="canControlEdit"> Возможность регулирования</param>
        /// <param name="controlFieldMode"> Режим регулирования</param>
        /// <param name="controlFieldName"> Абонент регулирования</param>
		public Layout(LayoutInfo info = null, int? btnFieldColumns = default, int? btnFieldRows = default, int? vuFieldColumns = default, int? vuFieldRows = default, int? vuFieldTotal = default, System.Collections.Generic.IList<string> abonentIds = null, System.Collections.Generic.IList<string> vuAbonentIds = null, bool? enableButtonField = default, bool? enableControlField = default, bool? canControlEdit = default, string controlFieldMode = null, string controlFieldName = null)
		{
			// Info holds only Id and Title. The grid sizes and abonent lists below are stored on
			// Layout itself.
			Info = info;
            // The button grid size is given as columns and rows, and nothing here checks that
            // AbonentIds fits it. For example, 4 columns by 3 rows gives 12 cells, while the list
            // may hold more or fewer.
            BtnFieldColumns = btnFieldColumns;
            BtnFieldRows = btnFieldRows;
            VuFieldColumns = vuFieldColumns;
            VuFieldRows = vuFieldRows;
            // VuFieldTotal is stored as given, not computed from VuFieldColumns and VuFieldRows.
            // With 5 per row and 2 rows it need not be 10, so code must not assume the three
            // values agree.
            VuFieldTotal = vuFieldTotal;
            // Both id lists are assigned by reference, not copied. They stay null when omitted and
            // do not become empty lists.
            AbonentIds = abonentIds;
            VuAbonentIds = vuAbonentIds;
            // The three flags are nullable. Null means not given, and code reading them must not
            // treat it as false.
            EnableButtonField = enableButtonField;
            EnableControlField = enableControlField;
            CanControlEdit = canControlEdit;
            // ControlFieldMode and ControlFieldName are free strings. ControlFieldName is not
            // checked against AbonentIds or VuAbonentIds.
            ControlFieldMode = controlFieldMode;
            ControlFieldName = controlFieldName;
        }
		/// <summary>
		/// Основная информация
		/// </summary>
		[JsonProperty(PropertyName = "Info")]
		public LayoutInfo Info { get; set; }
		/// <summary>
		/// Количество кнопочных столбцов
		/// </summary>
		[JsonProperty(PropertyName = "BtnFieldColumns")]
		public int? BtnFieldColumns { get; set; }
		/// <summary>
		/// Количество кнопочных рядов
		/// </summary>
		[JsonProperty(PropertyName = "BtnFieldRows")]
		public int? BtnFieldRows { get; set; }
		/// <summary>
		/// Количество ВУ-полей в одном ряду
		/// </summary>
		[JsonProperty(PropertyName = "VuFieldColumns")]
		public int? VuFieldColumns { get; set; }
		/// <summary>
		/// Количество ВУ-рядов
		/// </summary>
		[JsonProperty(PropertyName = "VuFieldRows")]
		public int? VuFieldRows { get; set; }
		/// <summary>
		/// Количество ВУ-полей
		/// </summary>
		[JsonProperty(PropertyName = "VuFieldTotal")]
		public int? VuFieldTotal { get; set; }
		/// <summary>
		/// Массив кнопочных абонентов
		/// </summary>
		[JsonProperty(PropertyName = "AbonentIds")]
		public System.Collections.Generic.IList<string> AbonentIds { get; set; }
		/// <summary>
		/// Массив абонентов ВУ
		/// </summary>
		[JsonProperty(PropertyName = "VuAbonentIds")]
		public System.Collections.Generic.IList<string> VuAbonentIds { get; set; }
		/// <summary>
		/// Видимость кнопочного поля
		/// </summary>
		[JsonProperty(PropertyName = "EnableButtonField")]
		public bool? EnableButtonField { get; set; }
		/// <summary>
		/// Видимость поля регулирования
		/// </summary>
		[JsonProperty(PropertyName = "EnableControlField")]
		public bool? EnableControlField { get; set; }
		/// <summary>
		/// Возможность регулирования
		/// </summary>
		[JsonProperty(PropertyName = "CanControlEdit")]
		public bool? CanControlEdit { get; set; }
		/// <summary>
		/// Режим регулирования
		/// </summary>
		[JsonProperty(PropertyName = "ControlFieldMode")]
		public string ControlFieldMode { get; set; }
		/// <summary>
		/// Абонент регулирования
		/// </summary>
		[JsonProperty(PropertyName = "ControlFieldName")]
		public string ControlFieldName { get; set; }
	}
}
