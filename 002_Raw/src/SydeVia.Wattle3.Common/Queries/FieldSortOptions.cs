using System;

namespace SydeVia.Wattle3.Common.Queries
{
	/// <summary>
	/// Описание поля для сортировки результата запроса.
	/// </summary>
	public class FieldSortOptions
	{
		/// <summary>
		/// Идентификатор поля для сортировки.
		/// </summary>
		public Guid FieldId { get; set; }

		/// <summary>
		/// Порядок сортировки.
		/// </summary>
		public FieldSortOrder SortOrder { get; set; }
	}
}
