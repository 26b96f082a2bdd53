namespace torbetra.Common.Serializer
{
  using System.IO;
  using System.Xml;
  using System.Runtime.Serialization;
  using System.Text;
  using torbetra.Common.ControlModel;
  /// <summary>
  /// Сериализует Форму.
  /// </summary>
  public class FormSerializer
  {

    /// <summary>
    /// Сериализовывает форму в строку
    /// </summary>
    /// <param name="report"></param>
    /// <returns></returns>
    public string Serialize(torbetra.Common.ControlModel.Report report)
    {
      NetDataContractSerializer serializer = new NetDataContractSerializer();
      using (MemoryStream memoryStream = new MemoryStream())
      {
        serializer.WriteObject(memoryStream, report);
        return Encoding.UTF8.GetString(memoryStream.ToArray());
      }
    }

    public void Serialize(XmlTextWriter writer, torbetra.Common.ControlModel.Report report)
    {
      NetDataContractSerializer serializer = new NetDataContractSerializer();
      using (writer)
      {
        serializer.WriteObject(writer, report);
      }
    }
    /// <summary>
    /// Десиарилизует форму из строки
    /// </summary>
    /// <param name="source">Форма в виде строки</param>
    /// <returns>Полиморфныый компонент Form</returns>
    public torbetra.Common.ControlModel.Report Deserialize(string source)
    {
      NetDataContractSerializer serializer = new NetDataContractSerializer();
      serializer.Binder = new ModelBinder();
      return (torbetra.Common.ControlModel.Report)serializer.ReadObject(XmlReader.Create(new StringReader(source)));
    }

    public torbetra.Common.ControlModel.Report Deserialize(TextReader source)
    {
      NetDataContractSerializer serializer = new NetDataContractSerializer();
      serializer.Binder = new ModelBinder();
      return (torbetra.Common.ControlModel.Report)serializer.ReadObject(XmlReader.Create(source));
    }

    public torbetra.Common.ControlModel.Report Deserialize(XmlTextReader source,bool NormalizeGrid)
    {
      NetDataContractSerializer serializer = new NetDataContractSerializer();
      serializer.Binder = new ModelBinder();
     torbetra.Common.ControlModel.Report  report=  (torbetra.Common.ControlModel.Report)serializer.ReadObject(source);
      if (NormalizeGrid)
      {
        //Привиодим 1-Грид и 2-Грид к одному номеру ID (2-й по номеру)
        ReportUtils.NormalizeGrid(report.Children);
      }
      return report;
    }

    /// <summary>
    /// Типы, которые читаются из файла формы: классы модели (сборка torbetraCommon), их списки и массивы,
    /// простые типы, строки, перечисления и типы каркаса, которые называют члены модели; любой другой тип,
    /// названный в данных, не создается.
    /// </summary>
    private class ModelBinder : SerializationBinder
    {
      private static readonly System.Type[] FrameworkTypes = { typeof(System.Drawing.Font), typeof(System.Text.RegularExpressions.Regex),
        typeof(System.TimeSpan), typeof(System.Collections.Specialized.StringCollection), typeof(System.Collections.ArrayList) };

      public override System.Type BindToType(string assemblyName, string typeName)
      {
        System.Type type = System.Type.GetType(typeName + ", " + (assemblyName == "0" ? typeof(object).Assembly.FullName : assemblyName), true);
        if (!Allowed(type))
          throw new SerializationException("Недопустимый тип в файле формы: " + typeName);
        return type;
      }

      private static bool Allowed(System.Type type)
      {
        if (type.IsArray)
          return Allowed(type.GetElementType());
        if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(System.Collections.Generic.List<>))
          return Allowed(type.GetGenericArguments()[0]);
        return type.Assembly == typeof(FormSerializer).Assembly || type.IsPrimitive || type.IsEnum || type == typeof(string)
          || System.Array.IndexOf(FrameworkTypes, type) >= 0;
      }
    }
  }
}
