/*
 * Collects descriptions of the public static fields and properties of a type and of its public
 * nested types into one dictionary keyed by description Id.
 * SnapShotInfrastructureMonitorValueDescription.TryNew decides which members qualify. An Id seen
 * twice anywhere in the scanned types throws. With validation on, which is the default, any member
 * that TryNew rejects also throws, and the message carries TryNew's error text.
 */
using SydeVia.Wattle3.Primitives;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace SydeVia.Wattle3.Common.Interfaces
{
    /// <summary>
    /// Хелпер работы с набором помеченных контрольных значений инфраструктуры снимка состояния.
    /// </summary>
    public static class WellknownSnapShotInfrastructureMonitorValuesHelpers
    {
        /// <summary>
        /// Собрать словарь описаний элементов.
        /// </summary>
        /// <param name="type">Тип.</param>
        /// <param name="validateAllFieldCollected">Для тестов - проверять, что все поля и свойства попали в набор.</param>
        /// <returns>Словарь описаний элементов, где ключ - идентификатор элемента.</returns>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="type"/> == null.
        /// </exception>
        public static Dictionary<Guid, SnapShotInfrastructureMonitorValueDescription> CollectDescriptions(Type type, bool validateAllFieldCollected = true)
        {
            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }

            var result = new Dictionary<Guid, SnapShotInfrastructureMonitorValueDescription>();
            // The local function writes into the shared result, so Ids must be unique across the
            // outer type and all its nested types together.
            void AddType(Type currentType)
            {
                foreach (var field in currentType.GetFields(BindingFlags.Public | BindingFlags.Static))
                {
                    if (SnapShotInfrastructureMonitorValueDescription.TryNew(field, out var item, out var error))
                    {
                        // The check runs before Add, so the duplicate is reported by Id in a
                        // readable message instead of as the dictionary's own argument error.
                        if (result.ContainsKey(item.Id))
                        {
                            throw new InvalidOperationException(
                                string.Format("Идентификатор '{0}' уже зарегистрирован.", item.Id));
                        }

                        result.Add(item.Id, item);
                    }
                    else if (validateAllFieldCollected == true)
                    {
                        // Because the flag defaults to true, a plain call fails on the first
                        // unsuitable public static member. Pass false to skip such members
                        // silently.
                        throw new InvalidOperationException($"Поле '{field.Name}' класса '{currentType.AssemblyQualifiedName}' не вошло в набор. " + error);
                    }
                }

                // Properties are scanned after fields and follow the same rules for duplicates and
                // validation.
                foreach (var property in currentType.GetObjectProperties(BindingFlags.Public | BindingFlags.Static))
                {
                    if (SnapShotInfrastructureMonitorValueDescription.TryNew(property, out var item, out var error))
                    {
                        if (result.ContainsKey(item.Id))
                        {
                            throw new InvalidOperationException(
                                string.Format("Идентификатор '{0}' уже зарегистрирован.", item.Id));
                        }

                        result.Add(item.Id, item);
                    }
                    else if (validateAllFieldCollected == true)
                    {
                        throw new InvalidOperationException($"Свойство '{property.Name}' класса '{currentType.AssemblyQualifiedName}' не вошло в набор. " + error);
                    }
                }
            }

            AddType(type);

            // GetNestedTypes without flags returns only public nested types. AddType does not
            // recurse, so types nested two levels deep are not scanned.
            foreach (var iterator in type.GetNestedTypes())
            {
                AddType(iterator);
            }

            return result;
        }
    }
}
