/*
 * Saves the state of Windows Forms controls to a text file named after the executable, and puts
 * that state back when the form starts. LoadParam stores the root control collection, reads each
 * "name value" line into arrParam and applies the list twice. GetParam sets the matching top-level
 * controls, and ParamToForm walks the whole tree through SetOneControl. SaveParam clears arrParam,
 * rebuilds it with the recursive FormToParam and writes one line per entry. Both fields are shared
 * by every method, and LoadParam must run before SaveParam or ParamToForm because only it sets the
 * control collection. Controls are matched to entries by Name and handled according to the exact
 * name of their runtime class.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Runtime.CompilerServices;
using System.IO;

namespace LanveRa
{
        public class Param_Form
        {
                //Конечный список с параметрами
                ArrayList arrParam = new ArrayList();
                /// <summary>
                /// Root collection of the form's controls, set only by LoadParam. arrParam above
                /// holds FormParam2 entries in the order they were read from the file or collected
                /// from the form.
                /// </summary>
                Control.ControlCollection controls = null;
                //Входной список

                public void FormToParam(Control.ControlCollection maincontr)
                {
                        // fpar is declared without a value and then has its fields assigned, which
                        // C# allows only for a struct. Each arrParam.Add therefore stores its own
                        // boxed copy, and reusing fpar for the next control leaves stored entries
                        // unchanged.
                        FormParam2 fpar;
                        // The executable's file name without extension, e.g. "Tool" for Tool.exe.
                        // It is stored in each entry, but SaveParam does not write it to the file.
                        string ModuleName = System.IO.Path.GetFileNameWithoutExtension(System.Windows.Forms.Application.ExecutablePath);
                        // Each call, including each recursive one, has its own try. An exception
                        // inside a child collection is reported there, and the parent loop goes on
                        // with the next sibling.
                        try
                        {
                                int concount = maincontr.Count;
                                for (int j = 0; j < concount; ++j)
                                {
                                        Control contr = maincontr[j];
                                        // Containers are searched before the container itself is
                                        // checked, so a child's entry comes before its
                                        // container's. For example, controls inside a
                                        // SplitContainer's panels are listed before its
                                        // SplitterDistance.
                                        if (contr.Controls.Count > 0)         //если этот элемент сложный
                                        {
                                                FormToParam(contr.Controls);
                                        }


                                        
                                        {
                                                // Every control gets its Name set as the key, but
                                                // only the types tested below are added to the list.
                                                fpar.ModuleName = ModuleName;
                                                fpar.ParamName = contr.Name;
                                                // Types are compared by exact runtime class name, so
                                                // a class derived from TextBox or any other listed
                                                // type is not saved. An empty TextBox is skipped, so
                                                // on load it keeps whatever text it had.
                                                if (contr.GetType().Name == "TextBox")
                                                {
                                                        fpar.ParamValue = contr.Text;
                                                        if (fpar.ParamValue.Length>0)
                                                        arrParam.Add(fpar);
                                                }
                                        
                                                if (contr.GetType().Name=="TrackBar")
                                                {
                                                        // Stored as "min max value" with single spaces. For
                                                        // example, Minimum 0, Maximum 100 and Value 40 give
                                                        // "0 100 40", which SetOneControl splits back into
                                                        // three parts.
                                                        string arr= ((TrackBar)contr).Minimum.ToString()+" "+ ((TrackBar)contr).Maximum.ToString()+" "+ ((TrackBar)contr).Value.ToString();
                                                        fpar.ParamValue = arr;
                                                        arrParam.Add(fpar);
                                                }
                                        
                                                // RadioButton and CheckBox states are saved even
                                                // when unchecked, as lowercase "true" or "false".
                                                if (contr.GetType().Name == "RadioButton")
                                                {
                                                        if (((RadioButton)contr).Checked)
                                                        {
                                                                fpar.ParamValue = "true";

                                                        }
                                                        else
                                                        {
                                                                fpar.ParamValue = "false";

                                                        }
                                                        arrParam.Add(fpar);
                                                }

                                                

                                                if (contr.GetType().Name == "SplitContainer")
                                                {
                                                        // The splitter position is saved as a decimal
                                                        // integer and read back with Convert.ToInt32.
                                                        fpar.ParamValue = ((SplitContainer)contr).SplitterDistance.ToString();
                                                        arrParam.Add(fpar);
                                                }

                                                if (contr.GetType().Name == "CheckBox")
                                                {
                                                        if (((CheckBox)contr).Checked)
                                                        {
                                                                fpar.ParamValue = "true";

                                                        }
                                                        else
                                                        {
                                                                fpar.ParamValue = "false";

                                                        }
                                                        arrParam.Add(fpar);
                                                }
                                        
                                        
                                                if (contr.GetType().Name == "ComboBox")
                                                {
                                                        if (((ComboBox)contr).Text == null)
                                                        {
                                                                // An empty ComboBox falls back to its first item; one
                                                                // with no items either is not saved.
                                                                fpar.ParamValue = (string)((ComboBox)contr).Items[0];
                                                                arrParam.Add(fpar);

                                                                // continue skips the remaining type tests, none of
                                                                // which can match a ComboBox anyway.
                                                                continue;
                                                        }
                                                        else if (((ComboBox)contr).Text.Length == 0)
                                                        {
                                                                // Empty text and no items at all means nothing is
                                                                // saved for this box.
                                                                if (((ComboBox)contr).Items.Count == 0)
                                                                        continue;
                                                                fpar.ParamValue = (string)((ComboBox)contr).Items[0];
                                                                arrParam.Add(fpar);

                                                                continue;
                                                        }
                                                        // Text that is neither null nor empty is saved
                                                        // exactly as shown, whether or not it is one of the
                                                        // items.
                                                        fpar.ParamValue = ((ComboBox)contr).Text;
                                                        if (fpar.ParamValue.Length>0)
                                                            arrParam.Add(fpar);
                                                }

                                                if (contr.GetType().Name == "ListBox")
                                                {
                                                        // An empty list is not saved, so on load it keeps
                                                        // its current items.
                                                        if(((ListBox)contr).Items.Count==0)
                                                                continue;
                                                        
                                                        string arr="";
                                                        for (int i = 0; i < ((ListBox)contr).Items.Count; ++i)
                                                        {
                                                                // Items are joined with '|', which no file path holds,
                                                                // so an item with a space comes back whole.
                                                                arr += ((ListBox)contr).Items[i].ToString();
                                                                
                                                                // The separator goes only between items, so "a" and
                                                                // "b c" give "a|b c" with no leading or trailing
                                                                // '|'.
                                                                if (i < ((ListBox)contr).Items.Count - 1)
                                                                        arr += "|";
                                                        }
                                                        fpar.ParamValue = arr;
                                                        if (fpar.ParamValue.Length > 0)
                                                                arrParam.Add(fpar);
                                                }
                                                
                                                if (contr.GetType().Name=="DataGridView")
                                                {
                                                        if (((DataGridView) contr).Rows.Count==0)           //если grid пуст
                                                                continue;

                                                        // Each row contributes its cell texts, each followed
                                                        // by one space, and rows are joined with nothing
                                                        // between them. Two rows over 3 columns, ("x", 5,
                                                        // true) and ("y", 6, false), give "x 5 True y 6
                                                        // False ".
                                                        int colscount=((DataGridView)contr).Columns.Count;
                                                        string arr = "";
                                                        for (int i = 0; i < ((DataGridView)contr).Rows.Count; ++i)
                                                        {
                                                                if (((DataGridView)contr).Rows[i].IsNewRow)   // the empty new-entry row
                                                                        continue;
                                                                string par = "";
                                                                for (int col = 0; col < colscount; ++col)
                                                                {
                                                                        string locpar="";
                                                                        // A cell holding null or a type other than bool, int
                                                                        // or string gives empty text. It still takes up its
                                                                        // position, which shows as two spaces in a row.
                                                                        if (((DataGridView)contr).Rows[i].Cells[col].Value is bool)
                                                                        {
                                                                                locpar = ((DataGridView)contr).Rows[i].Cells[col].Value.ToString();
                                                                        }
                                                                        if (((DataGridView)contr).Rows[i].Cells[col].Value is int)
                                                                        {
                                                                                locpar = ((DataGridView)contr).Rows[i].Cells[col].Value.ToString();
                                                                        }
                                                                        if (((DataGridView)contr).Rows[i].Cells[col].Value is string)
                                                                        {
                                                                                locpar = ((DataGridView)contr).Rows[i].Cells[col].Value.ToString();
                                                                        }
                                                                        par = par + locpar + " ";
                                                                }
                                                                arr += par;

                                                        }
                                                        fpar.ParamValue = arr;
                                                        // A grid that holds only the new-entry row leaves
                                                        // arr empty and is not saved.
                                                        if (fpar.ParamValue.Length > 0)
                                                                arrParam.Add(fpar);

                                                }
                                        }

                                }
                        }
                        catch (Exception Ex)
                        {
                                // The entries added before the failure stay in arrParam.
                                string mess = "error in SetParam:" + Ex.ToString();
                                System.Windows.Forms.MessageBox.Show(mess);
                        }

                }

                /// <summary>
                /// Applies one entry to every control in the tree whose Name equals ParamName, at
                /// any depth, without stopping at the first match. There is no try here, so
                /// exceptions reach ParamToForm's catch.
                /// </summary>
                void SetOneControl(FormParam2 fpar,Control.ControlCollection maincontr)
                {
                        int concount = maincontr.Count;
                        
                        for (int j = 0; j < concount; j++)
                        {
                                Control contr = maincontr[j];

                                // Children are searched first; the container itself is then
                                // checked against the same entry.
                                if (contr.Controls.Count > 0)         //если этот элемент сложный
                                {
                                        SetOneControl(fpar, contr.Controls);
                                }

                                
                                if (fpar.ParamName == contr.Name) //если имя контрола совпадает с именем параметра
                                {

                                        if (contr.GetType().Name == "TextBox")
                                        {
                                                contr.Text = fpar.ParamValue;
                                        }
                                        // A value that is not a whole number makes Convert.ToInt32
                                        // throw, which ends ParamToForm's loop.
                                        if (contr.GetType().Name == "SplitContainer")
                                        {
                                                ((SplitContainer)contr).SplitterDistance = Convert.ToInt32(fpar.ParamValue);
                                        }
                                        if (contr.GetType().Name == "TrackBar")
                                        {
                                                string[] arr = fpar.ParamValue.Split(' ');
                                                // Only a value of exactly three parts is applied, in
                                                // the order Minimum, Maximum, Value. Any other value
                                                // leaves the TrackBar unchanged.
                                                if (arr.Length == 3)
                                                {
                                                        ((TrackBar)contr).Minimum = Convert.ToInt32(arr[0]);
                                                        ((TrackBar)contr).Maximum = Convert.ToInt32( arr[1]);
                                                        ((TrackBar)contr).Value = Convert.ToInt32(arr[2]);
                                                }
                                                

                                        }
                                        if (contr.GetType().Name == "CheckBox")
                                        {
                                                // Accepts the lowercase "true" written by
                                                // FormToParam as well as "True". Anything else
                                                // unchecks the box.
                                                if (fpar.ParamValue=="true" ||fpar.ParamValue=="True")
                                                        ((CheckBox)contr).Checked = true;
                                                else
                                                        ((CheckBox)contr).Checked = false;
                                        }
                                        if (contr.GetType().Name == "RadioButton")
                                        {
                                                // Only "true" acts here. A saved "false" makes no
                                                // change to the button.
                                                if (fpar.ParamValue == "true" )
                                                        ((RadioButton)contr).Checked = true;
                                        }
                                        // SelectedItem picks an item equal to the value if there
                                        // is one. Setting Text afterwards shows the value even
                                        // when no item matches.
                                        if (contr.GetType().Name=="ComboBox")
                                        {
                                                ((ComboBox)contr).SelectedItem=fpar.ParamValue;
                                                ((ComboBox)contr).Text = fpar.ParamValue;

                                        }
                                        if (contr.GetType().Name=="ListBox")
                                        {
                                                // The saved items replace the list's items, so the
                                                // second pass of LoadParam adds none twice. Empty
                                                // parts are skipped.
                                                ((ListBox)contr).Items.Clear();
                                                // "a|b c" splits back into "a" and "b c", so an item
                                                // keeps its spaces.
                                                string[] arr = fpar.ParamValue.Split('|');
                                                for (int i = 0; i < arr.Length; ++i )
                                                {
                                                        if (arr[i].Length == 0)
                                                                continue; 
                                                        ((ListBox)contr).Items.Add(arr[i]);
                                                        
                                                }
                                        
                                        }

                                        if (contr.GetType().Name == "DataGridView")
                                        {
                                                // "x 5 True y 6 False " splits into 7 parts, the
                                                // last one empty because of the trailing space. With
                                                // 3 columns, 7 / 3 gives 2 rows, and integer
                                                // division drops the leftover empty part.
                                                string[] arr = fpar.ParamValue.Split(' ');
                                                int ColsCount = ((DataGridView)contr).Columns.Count;
                                                ((DataGridView)contr).Rows.Clear();   // the saved rows replace the grid's
                                                int ParamsCount = arr.Length / ColsCount;
                                                for (int i = 0; i < ParamsCount; ++ i )           //заполняем ряд
                                                {
                                                        // One string per column. The string array is passed
                                                        // as the params object[] of Rows.Add, so each string
                                                        // fills one cell.
                                                        string[] param_arr = new string[ColsCount];
                                                        for (int col = 0; col < ColsCount; col++)
                                                        {
                                                                // Row-major index: row 1, column 2 with 3 columns
                                                                // gives 1 * 3 + 2 = 5, which is "False" in the
                                                                // example above.
                                                                int ind = i * ColsCount + col;
                                                                param_arr[col] = arr[ind];


                                                        }
                                                        ((DataGridView)contr).Rows.Add(param_arr);
                                                }

                                        }

                                }
                                
                                
                        }
                }

                /// <summary>
                /// Uses the controls field, so LoadParam must have set it first. With no entries
                /// the method returns at once.
                /// </summary>
                public void ParamToForm()
                {
                        if (arrParam.Count == 0)
                                return;

                        FormParam2 fpar = new FormParam2();
                        try
                        {
                                // Entries are applied in list order, so a later entry for the same
                                // name overrides an earlier one. The catch lies outside the loop,
                                // so the first exception stops all the remaining entries.
                                for (int i = 0; i < arrParam.Count; ++i)
                                {
                                        fpar = (FormParam2)arrParam[i];
                                        SetOneControl(fpar, controls);   //устанавливаем контрол
                                }
                                
                        }
                        catch (Exception Ex)
                        {
                                string mess = "Prilara::Param::ParamToForm: " + Ex.ToString();
                                System.Windows.Forms.MessageBox.Show(mess);
                        }

                }

                //заполняем параметры
                public void GetParam()
                {

                        //if the params array is empty, return  
                        if (arrParam.Count == 0)
                                return;

                        try
                        {
                                // For each entry only the direct members of controls are scanned.
                                // SplitContainer and RadioButton are not handled here and are set
                                // only by ParamToForm.
                                for (int i = 0; i < arrParam.Count; ++i)
                                {
                                        FormParam2 fpar = (FormParam2)arrParam[i];
                                        //ищем их в форме
                                        {
                                                int concount = controls.Count;
                                                for (int j = 0; j < concount; j++)
                                                {
                                                        Control contr = controls[j];
                                                        if (fpar.ParamName == contr.Name)//если нашли такое имя в форме
                                                        {

                                                                if (contr.GetType().Name == "TextBox")
                                                                {
                                                                        contr.Text = fpar.ParamValue;
                                                                }
                                                                if (contr.GetType().Name == "CheckBox")
                                                                {
                                                                        if (fpar.ParamValue == "true" || fpar.ParamValue == "True")
                                                                                ((CheckBox)contr).Checked = true;
                                                                        else
                                                                                ((CheckBox)contr).Checked = false;
                                                                }
                                                                // Only SelectedItem is set, so a value that is not
                                                                // among the items shows only after SetOneControl
                                                                // sets Text.
                                                                if (contr.GetType().Name == "ComboBox")
                                                                {
                                                                        ((ComboBox)contr).SelectedItem = fpar.ParamValue;
                                                                }
                                                                // Items are added without clearing first.
                                                                // SetOneControl clears the list and adds them again
                                                                // afterwards.
                                                                if (contr.GetType().Name == "ListBox")
                                                                {
                                                                        string[] arr = fpar.ParamValue.Split('|');
                                                                        for (int k = 0; k < arr.Length; ++k)
                                                                        {
                                                                                if (arr[k].Length == 0)
                                                                                        continue;
                                                                                ((ListBox)contr).Items.Add(arr[k]);

                                                                        }

                                                                }

                                                                if (contr.GetType().Name == "TrackBar")
                                                                {
                                                                        string[] arr = fpar.ParamValue.Split(' ');
                                                                        if (arr.Length == 3)
                                                                        {
                                                                                ((TrackBar)contr).Minimum = Convert.ToInt32(arr[0]);
                                                                                ((TrackBar)contr).Maximum = Convert.ToInt32(arr[1]);
                                                                                ((TrackBar)contr).Value = Convert.ToInt32(arr[2]);
                                                                        }
                                                                        

                                                                }

                                                                // Rows are appended to any existing rows, using the
                                                                // same layout that SetOneControl decodes.
                                                                if (contr.GetType().Name == "DataGridView")
                                                                {
                                                                        string[] arr = fpar.ParamValue.Split(' ');
                                                                        int ColsCount = ((DataGridView)contr).Columns.Count;
                                                                        int ParamsCount =arr.Length/ColsCount;
                                                                        for (int ind = 0; ind < ParamsCount; ++ind)           //заполняем ряд
                                                                        {
                                                                                string[] param_arr=new string[ColsCount];
                                                                                for (int colind = 0; colind < ColsCount; ++colind)
                                                                                {
                                                                                        int locind = ind * ColsCount + colind;
                                                                                        param_arr[colind] = arr[locind];


                                                                                }
                                                                                ((DataGridView)contr).Rows.Add(param_arr);
                                                                        }
                                                                        
                                                                }
                                                        }

                                                }


                                        }
                                }

                        }
                        catch (Exception Ex)
                        {
                                string mess = "error in GetParam:" + Ex.ToString();
                                System.Windows.Forms.MessageBox.Show(mess);
                        }


                }

                /// <summary>
                /// Writes the form's current state, replacing the whole file on each call.
                /// </summary>
                public void SaveParam()
        {
                // Any failure, such as a read-only folder, is ignored with no message, unlike the
                // other methods, which show one.
                try
                {
                        // For C:\App\Tool.exe this builds C:\App\Tool_cfg.txt. LoadParam uses the
                        // same name.
                        string DirName = System.IO.Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath) + "\\";
                        string FileName = System.IO.Path.GetFileNameWithoutExtension(System.Windows.Forms.Application.ExecutablePath) + "_cfg.txt";
                        string FullName = DirName + FileName;

                        // Удаляем предыдущую уже записанную конфигурацию
                        this.arrParam.Clear();
                        
                        // controls is set only by LoadParam. Without that call FormToParam reports
                        // the failure, the list stays empty and the file below is rewritten with
                        // no lines.
                        this.FormToParam(controls);

                        // Записываем новый массив параметров
                        FormParam2 fpar = new FormParam2();

                        if (this.arrParam != null)
                        {

                                // false means overwrite, so entries for controls that are no
                                // longer saved disappear from the file.
                                System.IO.StreamWriter sw = new System.IO.StreamWriter(FullName, false);
                                for (int i = 0; i < arrParam.Count; ++i)
                                {
                                        fpar = (FormParam2)arrParam[i];
                                        // The first space separates name and value. LoadParam
                                        // splits at every space and joins the value parts again.
                                        string str = fpar.ParamName + " " + fpar.ParamValue;
                                        sw.WriteLine(str);
                                }
                                sw.Close();
                        }

                }
                catch (Exception)
                {
                }
        }  //сохранить параметры

                public void LoadParam(Control.ControlCollection col) //загрузить паараметры
                {
                        // Same path as SaveParam, derived from the executable's location and name.
                        string DirName = System.IO.Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath)+"\\";
                        string FileName = System.IO.Path.GetFileNameWithoutExtension(System.Windows.Forms.Application.ExecutablePath)+"_cfg.txt";
                        string FullName =DirName+FileName;
                        // Set before the file check, so on a first run with no file SaveParam
                        // still has a collection to read.
                        controls = col;
                        if (System.IO.File.Exists(FullName) == false)           //если файл не найден - выходим
                                return;
                        
                        FormParam2 fpar=new FormParam2();
                        
                        string ms = "";
                        // Reader and writer both use the StreamWriter and StreamReader default
                        // encoding, so the text round-trips unchanged.
                        StreamReader sr = new StreamReader(FullName);
                        while ((ms = sr.ReadLine()) != null)            //пока есть строки
                        {
                                string[] m = ms.Split(' ');
                                // A line with no space, or an empty line, has fewer than 2 parts
                                // and is skipped.
                                if (m.Length < 2)
                                        continue;           //Строка имеет неправильный формат

                                // The name is the first token, so it is expected to contain no
                                // spaces.
                                fpar.ParamName = m[0];
                                // When the value itself held spaces, the parts are joined again
                                // with single spaces. For example, "trk 0 100 40" gives the value
                                // "0 100 40", as it was written.
                                if (m.Length > 2)
                                {
                                        ms = String.Join(" ", m, 1, m.Length - 1);
                                }
                                else
                                {
                                        ms = m[1];
                                }

                                fpar.ParamValue = ms;
                                // Entries are appended to whatever arrParam already holds. Because
                                // fpar is a struct, each Add keeps its own copy.
                                arrParam.Add(fpar);
                        }

                        sr.Close();


                        // GetParam sets only the direct children of the stored collection, while
                        // ParamToForm walks the whole tree. Top-level controls are therefore set
                        // by both passes. Text and check values simply end the same, and ListBox
                        // and DataGridView contents are replaced by the second pass.
                        GetParam();
                        ParamToForm();  //устанавливаем в форму из arrParam


                }  //загрузить параметры



                /// <summary>
                /// Does no setup. controls stays null until LoadParam is called.
                /// </summary>
                public Param_Form()
                {

                }



        }

}
