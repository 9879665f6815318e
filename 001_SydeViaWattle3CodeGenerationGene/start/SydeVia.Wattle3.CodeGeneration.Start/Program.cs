/*
 * Reads a mapper model from the XML file named by the first argument and, for each mapper group in
 * it, writes the output of four generators into the folder named by the second argument. It
 * returns 2 on a wrong argument count, 1 on any of the filtered exception types, and 0 once every
 * file is written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SydeVia.Wattle3.CodeGeneration.Generators.Mappers;
using SydeVia.Wattle3.CodeGeneration.Generators.Schema;

// Запуск кодогенератора мапперов: модель XML -> файлы сгенерированного кода.
if (args.Length != 2)
{
    Console.Error.WriteLine("Использование: SydeVia.Wattle3.CodeGeneration.Start <модель.xml> <папка вывода>");
    return 2;
}

try
{
    SchemaModel model = SchemaModel.FromXml(File.ReadAllText(args[0]));
    Directory.CreateDirectory(args[1]);
    for (int index = 0; index < model.Mappers.Count; index++)
    {
        SchemaMappers schemaMappers = model.Mappers[index];
        // All four texts for a group are generated before any of them is written, so a failing
        // generator leaves that group without files while earlier groups stay on disk.
        var files = new Dictionary<string, string>
        {
            { "Interfaces", new MappersInterfacesCodeGenerator().Generate(schemaMappers) },
            { "Common", new MappersCommonCodeGenerator().Generate(schemaMappers) },
            { "Implements", new MappersImplementsCodeGenerator().Generate(schemaMappers) },
            { "Tests", new MappersTestsCodeGenerator().Generate(schemaMappers) },
        };
        foreach (KeyValuePair<string, string> file in files)
        {
            // The group index keeps names apart when two groups share a storage: group 0 with
            // SqlServer storage and key Interfaces gives 0.SqlServer.Interfaces.cs.
            string path = Path.Combine(args[1], $"{index}.{schemaMappers.Storage}.{file.Key}.cs");
            File.WriteAllText(path, file.Value);
            Console.WriteLine(path);
        }
    }

    return 0;
}
catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException || exception is InvalidOperationException || exception is System.Xml.XmlException || exception is FormatException)
{
    Console.Error.WriteLine("Ошибка: " + exception.Message);
    return 1;
}
