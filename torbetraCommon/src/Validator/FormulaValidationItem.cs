/*
 * Checks a grid cell's numeric value against the cell's CellValidating rule. The comparison value
 * is either a computed formula result or a fixed value. The rule's message is returned when the
 * comparison fails, and an empty string when it passes.
 */
using System;
using System.Linq;
using torbetra.Common.ControlModel;
using System.Runtime.Serialization;
using System.CodeDom.Compiler;

namespace torbetra.Common.Validator
{
  [DataContract]
  public class FormulaValidationItem : IValidationItem
  {
    /// <summary>
    /// The cell whose CellValidating settings drive the check; with a null cell every value passes.
    /// </summary>
    private GridCellItem cell;

    #region IValidationItem members

    public bool Editable
    {
      get { return true; }
    }

    public FormulaValidationItem(GridCellItem cell)
    {
      this.cell = cell;
    }

    public string Execute(object value)
    {
      if (cell == null) return String.Empty;

      // A null or unparsable value compares as 0.
      double parsedValue = 0;
      double dataFormula = 0;
      int lenNumber = 0;
      if (value != null)
      {
        double.TryParse(value.ToString(), out parsedValue);
        // lenNumber is the count of digits after the first '.' or ',', e.g. "12,345" gives 3 and
        // "1.2.3" gives 1.
        string[] partNumber = value.ToString().Split(".,".ToCharArray());
        if (partNumber.Count() == 1) lenNumber = 0;
        else lenNumber = partNumber[1].Trim().Length;
      }
      if (cell.CellValidating.ComparisonValueType == torbetra.Common.ControlModel.ComparisonValueType.Formula)
      {
        if (!double.IsNaN(cell.CellValidating.ValidatingCalculationValue))
        {
          dataFormula = cell.CellValidating.ValidatingCalculationValue;
          // The formula result is rounded to the number of decimals typed. For example, formula
          // 3.125 with input "3.13" rounds away from zero to 3.13, so Eq passes.
          dataFormula = Math.Round(dataFormula, lenNumber, MidpointRounding.AwayFromZero);
        }
        else
        {
          // A NaN formula result means no comparison value, so the cell passes.
          return "";//не ругаемся на нулл
        }
      }
      else
      {
        // A null fixed comparison value compares as 0.
        dataFormula = cell.CellValidating.ValueForComparison ?? 0;
      }
      bool result = false;
      // A comparison type not listed leaves result false, so the message is returned.
      switch (cell.CellValidating.Comparison)
      {
        case torbetra.Common.ControlModel.ComparisonType.Eq:
          if (parsedValue == dataFormula) result = true;
          break;
        case torbetra.Common.ControlModel.ComparisonType.NotEq:
          if (!(parsedValue == dataFormula)) result = true;
          break;
        case torbetra.Common.ControlModel.ComparisonType.Gt:
          if (parsedValue > dataFormula) result = true;
          break;
        case torbetra.Common.ControlModel.ComparisonType.Ge:
          if (parsedValue >= dataFormula) result = true;
          break;
        case torbetra.Common.ControlModel.ComparisonType.Ls:
          if (parsedValue < dataFormula) result = true;
          break;
        case torbetra.Common.ControlModel.ComparisonType.Le:
          if (parsedValue <= dataFormula) result = true;
          break;
      }
      if (!result)
      {
        return cell.CellValidating.ResultComparisonMessage;
      }
      return string.Empty;
    }

    public object Clone()
    {
      // The copy shares the same cell reference.
      return this.MemberwiseClone();
    }

    #endregion

  }
}
