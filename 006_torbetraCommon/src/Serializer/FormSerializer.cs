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
      return (torbetra.Common.ControlModel.Report)serializer.ReadObject(XmlReader.Create(new StringReader(source)));
    }

    public torbetra.Common.ControlModel.Report Deserialize(TextReader source)
    {
      NetDataContractSerializer serializer = new NetDataContractSerializer();
      return (torbetra.Common.ControlModel.Report)serializer.ReadObject(XmlReader.Create(source));
    }

    public torbetra.Common.ControlModel.Report Deserialize(XmlTextReader source,bool NormalizeGrid)
    {
      NetDataContractSerializer serializer = new NetDataContractSerializer();
     torbetra.Common.ControlModel.Report  report=  (torbetra.Common.ControlModel.Report)serializer.ReadObject(source);
      if (NormalizeGrid)
      {
        //Привиодим 1-Грид и 2-Грид к одному номеру ID (2-й по номеру)
        ReportUtils.NormalizeGrid(report.Children);
      }
      return report;
    }
  }
}
