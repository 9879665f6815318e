using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.CompilerServices;
using SydeVia.Wattle3.Primitives;

namespace SydeVia.Wattle3.Common
{
	/// <summary>
	/// Значения доменного объекта.
	/// </summary>
	public static class CommonDomainObjectValues
	{
		/// <summary>
		/// Список названий всех известных постоянных.
		/// </summary>
		public static readonly IReadOnlyDictionary<Guid, string> DisplayNames;

		#region Known instance identifiers

		/// <summary>
		/// Идентити доменного объекта.
		/// </summary>
		[Description("Идентити доменного объекта")]
		public static readonly Guid Identity = Guid.Parse("4F414FBB-4B25-4691-80C3-9897FC5BE61B");

		/// <summary>
		/// Идентификатор типа доменного объекта.
		/// </summary>
		[Description("Тип доменного объекта")]
		public static readonly Guid TypeId = Guid.Parse("10521267-B6CE-42BB-A891-081C6482F076");

		#endregion

		static CommonDomainObjectValues()
		{
			// Заполнить список констант.
			WellknowConstantsHelper.CollectDisplayNames(out DisplayNames, MethodInfo.GetCurrentMethod().DeclaringType);
		}

		#region Methods

		/// <summary>
		/// Возвращает отображаемое имя.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static string GetDisplayName(Guid id)
		{
			return DisplayNames.TryGetValue(id, out var name) ? name : id.ToString();
		}

		#endregion
	}
}
