using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

using SydeVia.Wattle3.Primitives;

namespace SydeVia.Wattle3.Common.Queries
{
	/// <summary>
	/// Коллекция значений параметров запроса.
	/// </summary>
	public class QueryParameterValues : IQueryParameterValues
	{
		/// <summary>
		/// Словарь значений параметров запроса.
		/// </summary>
		private readonly IDictionary<Guid, object> m_values;

		/// <summary>
		/// Конструктор. Создаёт коллекцию значений параметров запроса из словаря.
		/// </summary>
		/// <param name="values">
		/// Словарь пар "идентификатор параметра запроса" и "значение параметра запроса", 
		/// из которого создаётся коллекция значений параметров запроса.
		/// </param>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public QueryParameterValues(IDictionary<Guid, object> values)
		{
			if (values == null)
			{
				ThrowsHelper.ThrowArgumentNullException(nameof(values));
			}
			m_values = new ConcurrentDictionary<Guid, object>(values);
		}

		/// <summary>
		/// Конструктор. Создаёт пустую коллекцию значений параметров запроса.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public QueryParameterValues()
		{
			m_values = new Dictionary<Guid, object>();
		}

		/// <summary>
		/// Добавляет в коллекцию пары "идентификатор параметра запроса" и "значение параметра запроса".
		/// </summary>
		/// <param name="values">
		/// Словарь пар "идентификатор параметра запроса" и "значение параметра запроса".
		/// </param>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void AddValues(IDictionary<Guid, object> values)
		{
			if (values == null)
			{
				ThrowsHelper.ThrowArgumentNullException(nameof(values));
				return;
			}
			foreach (KeyValuePair<Guid, object> item in values)
			{
				AddValue(item.Key, item.Value);
			}
		}

		/// <summary>
		/// Удаляет из коллекции значение параметра запроса по идентификатору параметра запроса.
		/// </summary>
		/// <param name="id">Идентификатор параметра запроса.</param>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void RemoveValue(Guid id)
		{
			lock (m_values)
			{
				m_values.Remove(id);
			}
		}

		/// <summary>
		/// Добавляет в коллекцию пару "идентификатор параметра запроса" и "значение параметра запроса".
		/// </summary>
		/// <param name="id">Идентификатор параметра запроса.</param>
		/// <param name="value">Значение параметра запроса.</param>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void AddValue(Guid id, object value)
		{
			if (value == null)
			{
				ThrowsHelper.ThrowArgumentNullException(nameof(value));
			}
			lock (m_values)
			{
				if (m_values.ContainsKey(id))
				{
					ThrowsHelper.ThrowInvalidOperationException($"Значение параметра '{id}' уже существует.");
				}
				m_values.Add(id, value);
			}
		}

		/// <summary>
		/// Добавляет в коллекцию пару "идентификатор параметра запроса" и "значение параметра запроса".
		/// </summary>
		/// <typeparam name="T">Тип значения параметра запроса.</typeparam>
		/// <param name="id">Идентификатор параметра запроса.</param>
		/// <param name="value">Значение параметра запроса.</param>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void AddValue<T>(Guid id, T value)
		{
			if (value == null)
			{
				ThrowsHelper.ThrowArgumentNullException(nameof(value));
			}
			lock (m_values)
			{
				if (m_values.ContainsKey(id))
				{
					ThrowsHelper.ThrowInvalidOperationException($"Значение параметра '{id}' уже существует.");
				}
				m_values.Add(id, value);
			}
		}

		/// <summary>
		/// Возвращает из коллекции значение параметра запроса по идентификатору параметра запроса.
		/// </summary>
		/// <param name="id">Идентификатор параметра запроса.</param>
		/// <returns>Значение параметра запроса.</returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public object GetValue(Guid id)
		{
			lock (m_values)
			{
				if (!m_values.TryGetValue(id, out object value))
				{
					ThrowsHelper.ThrowInvalidOperationException($"Значение параметра '{id}' не найдено.");
				}
				return value;
			}
		}
	}
}
