using System.Drawing;

namespace ViewSpectr3
{
	/// <summary>
	/// Settings carried from one seismic file's processing to the next. As a struct, every
	/// assignment copies all fields.
	/// </summary>
	public struct param_ViewSpectr3
	{
		// переменные, сохраняемые от одной обработки (сейс.файла) к другой.
		public string gra_format;		// формат графических файлов
		public int cdp, discret, time;	// градации цвета
		public int r, g, b, rgb_int;	// поле цвета (дополнительное)
		
		/// <summary>
		/// view_na and view_ko bound the traces displayed. proc_na and proc_ko separately bound the
		/// traces processed, so the two ranges can differ.
		/// </summary>
		public int view_na, view_ko;	// с какого трасса по какой отображать
		public int gain;				// усиление
		public int pix_trace;			// шаг трасс в пикселах
		public float time_scale;		// масштаб времени
		public int spec_len;			// длина анализируемого интервала
		public int max_tras;			// максимальное кол-во трасс в массиве
								
		public bool ShowSpec;			// отображать спектры
		public bool CountSpec;			// считать спектры
		public Color curr_color;        // ткущий цвет фона графика
		
		public string Curr_Dir;
		public string File_Mask;
		
        public string Spec_Folder;		// путь к каталогу спектров
		public string Graph_Folder;		// путь к каталогу графиков
		public string Color_Folder;		// путь к каталогу раскрашенных шариков
		public string Newro_Folder;		// путь к каталогу графиков с нейросетевыми метками
		
		public int proc_na;				// с какого трасса по какой обрабатывать
		public int proc_ko;
		
		public bool app_ampl;			// находить ли ненулевую амплитуду?

		public bool save_graph;
		public bool save_newro;
		public bool save_color;
		
		public string out_file_name;
	}
	
	// координаты точек, для которых будем искать спектры
	// и определять главные частоты
	public struct TracePointXY
	{
		public int X;			// координата по оси X
		public int Y;			// координата по оси Y
		public int TraceNum;	// послед. номер трассы
		public int Time;		// время отбора Time = Discret * TraceNum
		public int Discret;
		public int zwd1;
		public int zwd2;
		public float Z;			// значение параметра (например, частоты)
	}
	
}
