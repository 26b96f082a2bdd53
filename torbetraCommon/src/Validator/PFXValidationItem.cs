/*
 * Two validators cross-check a request-number prefix and a department name on the same page
 * through Utils.GetDivByCode. PFXValidationItem runs on the prefix and compares it with the first
 * child named "dpfx…". PFXDValidationItem runs on the department and compares it with the first
 * child named "pfx…". Both return null on success; otherwise they return the caught exception's
 * message, including a not-found message when the page has no such child.
 */
using System;
using torbetra.Common.ControlModel;
using System.Runtime.Serialization;
using System.CodeDom.Compiler;

namespace torbetra.Common.Validator
{
  [DataContract]
  public class PFXValidationItem : IValidationItem
  {
    /// <summary>
    /// Set only by the page constructor; if it is null, the loop throws inside the try block and
    /// that exception's message is returned.
    /// </summary>
    private torbetra.Common.ControlModel.Page pgParent = null;

    public PFXValidationItem()
    {
    }

    public PFXValidationItem(torbetra.Common.ControlModel.Page pg) : this()
    {
      pgParent = pg;
    }

    #region IValidationItem Members

    string IValidationItem.Execute(object value)
    {
      string sEditValue = null;
      string sDivision = "";

      // A null or empty value passes; any other value must be a string for the cast.
      if ((value == null) || ((string)value).Length == 0)
        return null;

      try
      {
        sDivision = Utils.Utils.GetDivByCode((string)value).ToUpper();

        // Only the first "dpfx" child is examined. The check is true when both texts match after
        // trimming and upper-casing, e.g. " отдел " and "ОТДЕЛ". On a match,
        // PerfomEditValueChanged is raised on that combo; otherwise the mismatch message is
        // thrown.
        foreach (BaseControl child in pgParent.Children)
        {
          if (child.Name.StartsWith("dpfx"))
          {
            sEditValue = child.EditValue.ToString().Trim().ToUpper();
            if (sEditValue == sDivision)
            {
              ((child as ComboBox)).PerfomEditValueChanged();
              return null;
            }
            throw new Exception("ПРЕФИКС НОМЕРА ЗАПРОСА не соответствует СТРУКТУРНОМУ ПОДРАЗДЕЛЕНИЮ ЦБ РФ");
          }
        }
        throw new Exception("НЕ НАЙДЕН соответствующий компонент ИМЕНИ_ДЕПАРТАМЕНТА с Name, начинающегося с dpfx...");
      }
      catch (Exception ex)
      {
        return ex.Message;
      }
    }

    object IValidationItem.Clone()
    {
      return this.MemberwiseClone();
    }

    bool IValidationItem.Editable
    {
      get { return true; }
    }

    #endregion
  }


  [DataContract]
  public class PFXDValidationItem : IValidationItem
  {
    private torbetra.Common.ControlModel.Page pgParent = null;

    public PFXDValidationItem()
    {
    }

    public PFXDValidationItem(torbetra.Common.ControlModel.Page pg)
      : this()
    {
      pgParent = pg;
    }

    #region IValidationItem Members

    string IValidationItem.Execute(object value)
    {
      string sValue = "";
      string sEditValue = "";

      // A null or empty value, or the fixed "Территориальные учреждения Банка России" text, passes
      // without a check; a ComboBox value contributes its EditValue.
      if ((value == null || value.ToString() == @"Территориальные учреждения Банка России") || value.ToString().Length == 0)
          return null;
      else
        if(value is ComboBox) sValue = (value as ComboBox).EditValue.ToString();
        else sValue = value.ToString().Trim();

      try
      {
        foreach (BaseControl child in pgParent.Children)
        {
          // Only the first "pfx" child is examined, comparing trimmed text case-sensitively. On a
          // mismatch or any error, the inner catch clears the prefix field and rethrows to the
          // outer catch, which returns the message.
          if (child.Name.StartsWith("pfx"))
          {
            try
            {
              sEditValue = Utils.Utils.GetDivByCode((child as SimpleEdit).Text);
              if (sEditValue.Trim() != sValue.Trim())
              {
                throw new Exception("НАИМЕНОВАНИЕ СТРУКТУРНОГО ПОДРАЗДЕЛЕНИЯ ЦБ РФ не соответствует ПРЕФИКСУ НОМЕРА ЗАПРОСА");
              }
            }
            catch
            {
              (child as SimpleEdit).EditValue = "";
              throw;
            }
            (child as SimpleEdit).PerfomEditValueChanged();
            return null;
          }
        }
        throw new Exception("Не найден соответствующий компонент ОСНОВАНИЕ НАПРАВЛЕНИЯ (номер письма) с NAME начинающийся с pfx...");
      }
      catch (Exception ex)
      {
        return ex.Message;
      }
    }

    object IValidationItem.Clone()
    {
      // The copy shares the same page reference.
      return this.MemberwiseClone();
    }

    bool IValidationItem.Editable
    {
      get { return true; }
    }

    #endregion
  }
}
