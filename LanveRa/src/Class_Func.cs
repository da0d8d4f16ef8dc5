/*
 * Declares the shared data types of the program: the IExec_Job contract for a job step, the
 * JobStru job descriptor and the WorkData payload, parameter and settings structs for views,
 * velocity, spectra, anomaly and run options, SEG-Y trace header layouts, network node records and
 * a tcpCallback delegate. Nearly every type is a plain struct of public fields with no methods, so
 * the code that uses them sets and checks their values. JobStru, ParamView, WorkData, FormParam2,
 * SegyStruct and AnomalStruct carry [Serializable], so the binary formatter imported here can
 * write them whole, while the rest cannot be passed through it.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using Microsoft.Win32;
using System.Runtime.Serialization.Formatters.Binary;
using System.Net.Sockets;
using System.Runtime.Serialization.Formatters;
using System.Management;

namespace LanveRa
{
    //###################################################################
    public interface IExec_Job
    {
        /// <summary>
        /// This runs one job step on the given WorkData and returns the results as a list.
        /// </summary>
        ArrayList Exec(WorkData wData);
        /// <summary>
        /// The meaning of the returned number is set by each implementing class, since the
        /// interface gives no rule for it.
        /// </summary>
        int GetProcNumber();
    }
}
//###################################################################
[Serializable]
public struct JobStru
{
    public string Name;
    public string LibName;
    /// <summary>
    /// Because JobStru is a struct, copying it copies only the reference to par, so every copy
    /// shares one list and a change made through any copy shows in all of them.
    /// </summary>
    public ArrayList par;
    public int NumInJob;
    public long ID;
    /// <summary>
    /// t and obj hold the job type and its instance. They are empty until something assigns them.
    /// </summary>
    public System.Type t;
    /// <summary>
    /// When a JobStru is binary-serialized, a non-null obj is written with it, so the class of the
    /// instance it holds must be serializable too or the formatter throws.
    /// </summary>
    public object obj;
}
//###################################################################
public struct SpsCfgStruc
{
    /// <summary>
    /// SpsCfgStruc has no [Serializable] attribute, so a binary formatter rejects it, for example
    /// if it is placed inside a serialized list.
    /// </summary>
    public string m_File;
    public int m_Start,m_End;
    public System.Type m_Type;
    public string m_Name;
}
namespace LanveRa
{
    //###################################################################
    public struct MyConfidStruct
    {
        public string sect,name,val;
    }
}
//###################################################################
[Serializable]
public struct ParamView
{
    /// <summary>
    /// ParamView is a large value type, so each assignment or pass by value copies every field, and
    /// changes made to a copy never reach the original.
    /// </summary>
    public int m_wd1, m_wd2, m_AgcWin, m_AgcLevel, m_NTraces;
    public bool UseLevelFile;
    public string m_Title, m_mapTitle, m_WorkDir, m_Area, m_Client, LevelFile;
    public bool m_UseWorkDir;
    public float Color_Val_max_Plus;
    public float Color_Val_max_Minus;
    public float Color_Val_min_Plus;
    public float Color_Val_min_Minus;
    public bool Show_Plus;
    public bool Show_Minus;
    public string m_Base_wd1,m_Base_wd2;
    public string m_WdX,m_WdY;//заголовки для 4го формата:

    public string m_Limit,GraFormat;

    public bool m_Base_view1,m_Base_view2;
	public string Serv_Name;
	public string Base_Name;
	public int scaleMap;
	public int XlineDistance;
	public int YlineDistance;
	public int m_CrossCross;
	public bool m_ByLines;
	public bool NormFon;
	/// <summary>
	/// Color is a struct, so SliceFonColor defaults to Color.Empty rather than null when nothing
	/// sets it.
	/// </summary>
	public System.Drawing.Color SliceFonColor;
	public string n_Disk;
	public string n_Path;
	public bool m_Sort_X;
	public bool m_Sort_Y;

    //для опроса
    public bool radio_traces;
	public bool radio_Info_Only;
    public string m_Base_Offset,m_Base_Xbin,m_Base_Ybin,m_Base_Num_PV,m_Base_Num_PP,m_Base_OGT,m_Base_Order,m_Base_Sort;

    //для SEMB
    public int VelStep;
    public int VelNa;
    public int VelKo;
    public int m_TimeStepApri;
    public int m_TimeStep;
    public int m_VelInHor;
    public int Apri_NX;
    public int Apri_NY;

    public float OffsetKoef; 
    public int  m_DX, m_DY, Xsize, Ysize, XStep, YStep, NofGroups, GroupBy, PercentFromApri;



    public int v_LowFreq, v_HiFreq, v_Decon_t1, v_Decon_t2, v_Decon_Phase;
    //фильтры v_LowFreq и v_HiFreq
    public bool v_DoFilter;
    //Сжатие v_Decon_t1 и v_Decon_t2 m_Decon_Phase v_DoDecon 
    public bool v_DoDecon;
    /// <summary>
    /// The filter, decon and v_CountApriOnly fields repeat the same names in VelStatStruct, and
    /// nothing in either struct keeps the two sets in step.
    /// </summary>
    public bool v_CountApriOnly;

    public bool m_SpecAllTrass, m_SpecFullTime;
    public int m_trace1, m_trace2, m_SpecTime1, m_SpecTime2, Spec_f1, Spec_f2, m_TraceLen;
    /// <summary>
    /// In a default ParamView every number here starts at 0, every bool at false and every string
    /// at null.
    /// </summary>
    public float m_DT;
}
//###################################################################
[Serializable]
public struct WorkData
{
    /// <summary>
    /// WorkData travels whole through binary serialization. The items in data and jobs must be
    /// serializable.
    /// </summary>
    public int size;
    public string UpdatePath;
    public ArrayList data;
    /// <summary>
    /// As with JobStru.par, copies of a WorkData share the data and jobs lists rather than
    /// duplicating them.
    /// </summary>
    public ArrayList jobs;
    public bool RetData;
    /// <summary>
    /// ID is a long, the same type as JobStru.ID.
    /// </summary>
    public long ID;
    public string S_Limit;
    public bool m_2d;
}
//###################################################################
public struct TcpDataStru
{
    public string discr;
    /// <summary>
    /// len is stored apart from d, and nothing here keeps it equal to d.Length; d stays null until
    /// it is assigned.
    /// </summary>
    public int len;
    public byte[] d;
}
//###################################################################
public struct StatTxt
{
    public float x, y, st;
    public char SR;
}
//###################################################################
public struct QualityStru
{
    public float MiddFreq;
    public float SignalRes;
    public float SignalResLimit;
    public float SignalNois;
    public float Cleanness;
    public float Resolution;
    public float LimitResolution;
    public float SpectrWidht;
}
//###################################################################
public struct LineXY_Stru
{
    public int Num1, Num2;
    public PointF poi, GraPoi;
}
//###################################################################
public struct LineStru
{
    public int line;
    public int Num1, Num2;
    public PointF poi1, poi2;
    public PointF GraPoi1, GraPoi2;
    public bool Cross;
}
//###################################################################
[Serializable]
public struct FormParam2
{
    public string ModuleName, ParamName, ParamValue;
}
//###################################################################
public struct GeomStruct
{
    public float bin_MinX,bin_MaxX,bin_MinY,bin_MaxY,bin_DX,bin_DY;
    public int bin_X1,bin_Y1;
    public double bin_alf;
    public int bin_MaxTrasAuto;
}
//###################################################################
public struct BinLineStruc
{
    public float x1,x2,y1,y2,x_size,y_size,x_dist,y_dist;
    public int First_Xbin,First_Ybin;
    public string Sfile,Rfile,Xfile;
}
//###################################################################
public struct CoordStru
{
    /// <summary>
    /// X and Y are 64-bit longs, unlike the int and float coordinates in the other structs.
    /// </summary>
    public long X,Y;
}
//###################################################################
public struct VelStatStruct
{
    public int v_Noffset;
    public float v_KoeffOffset;
    public int v_LowFreq, v_HiFreq, v_Decon_t1, v_Decon_t2,v_Decon_Phase;
    public bool v_DoFilter,v_DoDecon,v_CountApriOnly;
    public int v_XgridSize,v_YgridSize,v_OffsetBufSize;
}
//###################################################################
public struct RunStruct
{
    public string Format;
	public bool Count_Spectr,Count_Mix,Count_Pole,m_CountSpecHor,SaveOrigin;
	public bool Pdf_Spectr,Pdf_Mix,Gra_Spectr,Gra_Mix,Gra_Pole,Graph_SpecHor,Anomal_River, Anomal_Hor, Anomal_Both;
	public string Anomal_FileName,ViewProgrammName,m_OutName;
	public int CrossWd,CrossNum;
	public bool CountBase;
    /// <summary>
    /// list is a reference, so copies of a RunStruct share one ArrayList.
    /// </summary>
    public ArrayList list;
	/// <summary>
	/// Nthreads starts at 0 in a default RunStruct, so a value has to be set before it is used as a
	/// thread count.
	/// </summary>
	public int Nthreads;
}
//###################################################################
public struct VelStruct
{
    public float Kach;
    public float Vel;
    /// <summary>
    /// All eight position and time fields are ints, while Kach and Vel are floats.
    /// </summary>
    public int Time,NewTime,X,Y,X_PV,Y_PV,X_PP,Y_PP;
}
//###################################################################
public struct OneSegyTraceStruct
{
    public string name;
    public int StartByte,len;
    public string typ;
}
//###################################################################
public struct OneSegyField
{
    /// <summary>
    /// The first four fields match OneSegyTraceStruct; this struct adds the Def_ copies next to
    /// them.
    /// </summary>
    public string name;
    public int StartByte,len;
    public string typ;
    /// <summary>
    /// The Def_ fields keep a default start byte, length and type next to the current ones, so a
    /// field layout can be reset.
    /// </summary>
    public int Def_StartByte,Def_len;
    public string Def_typ;
}
//###################################################################
[Serializable]
public struct SegyStruct
{
    /// <summary>
    /// int fields hold 4-byte header values and short fields hold 2-byte ones, so a short field
    /// keeps only values from -32768 to 32767.
    /// </summary>
    public int NumInLine;
    public int NumInReel;
    public int FFID;
    public int NumInRecord;
    public int SP;
    public int CDP;
    public int Num;

    public short TraceType;
    public short VertStacked;
    public short HorStacked;
    public short DataUse;
    public int Distance;

    public int ReceivElev;
    public int SurfSouceElev;
    public int SurfSouceDepth;
    public int DatumElevGroup;
    public int DatumElevSouce;
    public int WaterDepthSouce;
    public int WaterDepthReceiv;
    /// <summary>
    /// ScaleElevDep follows the same sign rule as ScaleCoord: for ScaleElevDep 10 and a stored
    /// ReceivElev of 50 the real value is 500, and for -10 it is 5.
    /// </summary>
    public short ScaleElevDep;
    /// <summary>
    /// In SEG-Y a negative coordinate scalar divides the coordinates and a positive one multiplies
    /// them.
    /// </summary>
    public short ScaleCoord;
    /// <summary>
    /// The coordinates are kept unscaled, so ScaleCoord has to be applied on use: for ScaleCoord
    /// -100 and a stored SouseX of 123456 the real value is 1234.56.
    /// </summary>
    public int SouseX;
    public int SouseY;
    public int ReceivX;
    public int ReceivY;
    public short CoordUnits;
    public short WeathVeoc;
    public short SubWeathVeoc;

    public short UpHolTimeSourc;
    public short UpHolTimeReceiv;
    public short SouceStatic;
    public short ReceivStatic;
    public short TotalStatic;
    public short LagTimeA;
    public short LagTimeB;
    public short TimeDelay;
    public short MuteStart;
    public short MuteEnd;

    public short TraceLength;
    public short SampleInterv;
    public short GainType;
    public short InstrumentGain;
    public short GainConstant;
    public short Correlated;
    public short SweepFreqStart;
    public short SweepFreqEnd;
    public short SweepLength;
    public short SweepType;
    public short SweepTaperStart;
    public short SweepTaperEnd;
    public short TaperType;
    public short AliasFreq;
    public short AliasSlope;
    public short NotchFilFreq;
    public short NotchFilSlop;
    public short LowCutFreq;
    public short HiCutFreq;
    public short LowCutSlope;
    public short HiCutSlope;
    public short YearData;
    public short Day;
    public short Hour;
    public short Minute;
    public short Second;
    public short TimeCod;
    public short TraceWeighting;
    public short GeoNumRoll;
    public short GeoNumTrace1;
    public short GeoNumTraceLast;
    public short GapSize;
    public short OverTravel;
    public short Cross;
    public short Format;
    public short NoConvert;
    public short Componenta;
    public short Vel;
    public short Ybin;
    public short wd2;
    public short Xbin;
    public short wd1;
    public short PPline;
    public short PPnum;
    public short PVline;
    public short PVnum;
    public short FirstBreak;

    public short Opt15;
    public short Opt16;
    public short Opt17;
    public short Opt18;
    public short Opt19;
    public short Opt20;
    public short Opt21;
    public short Opt22;
    public short Opt23;
    public short Opt24;
    public short Opt25;
    public short Opt26;
    public short Opt27;
    public short Opt28;
    public short Opt29;
    public short Opt30;
}
//###################################################################
[Serializable]
public struct AnomalStruct
{
    public int win;
    public int four;
    public int SpectrSize;
    public int DT;
    public int begin;
    public int end;
    public int freq1;
    public int freq2;
    public int find_max;
    public bool centr;
    public bool norm_spec;
    public bool norm_data;
    public bool clear_freq;
    public bool m_Invers;
    public bool m_Square;
    public int recalc;
    public int normType;
    public int m_Hor;
    public int m_H;
    public int m_Res_Var;
    public float angle;
    public float disp;
    public int buff;
    public int MedFiltrX;
    public int MedFiltrY;
    public bool LevelAuto;
    public bool Mirror;
    /// <summary>
    /// RunStruct has its own Anomal_FileName, and nothing links the two fields.
    /// </summary>
    public string Anomal_FileName;
    public bool m_Sigma3;
    public bool CountAllFreq;
    public bool CountGas;
    public bool CountOil;
    public float K_zatuh;
    public int gasNum;
    public int oilNum;
    public int CenterNum;
}
//###################################################################
public struct Param_Net
{
    /// <summary>
    /// Port_Init is the first port number. The meaning of the other ports is set by the code using
    /// it.
    /// </summary>
    public int Port_Init;
    /// <summary>
    /// All three strings are null in a default Param_Net until they are assigned.
    /// </summary>
    public string m_UpdateFolder;
    public string m_WorkDir;
    public string m_ProjectName;
    /// <summary>
    /// m_NoNetwork is a flag for running without network nodes.
    /// </summary>
    public bool m_NoNetwork;
}
//###################################################################
public struct Compu
{
    /// <summary>
    /// Compu describes one node: its host, port and processor count.
    /// </summary>
    public string host;
    /// <summary>
    /// tcpCallback takes host, port, num and proc_num, the same four values Compu holds, so a
    /// handler can fill a Compu straight from its arguments.
    /// </summary>
    public int Num;
    public bool da;
    public string uniname;
    public int port;
    public int proc_num;
}
//###################################################################
internal struct FilePos_Stru
{
    /// <summary>
    /// FilePos_Stru is internal, unlike the other structs here, so it is visible only inside this
    /// assembly.
    /// </summary>
    public int id;
    public string name;
    public long pos;
    public int format;
    public int CrossN;
    public int wd1, wd2;
    /// <summary>
    /// Tras_ID is a long, while id is an int.
    /// </summary>
    public long Tras_ID;
    public int Distance;
}
//###################################################################
public struct FileBase_Stru
{
    /// <summary>
    /// id, name and format repeat the first fields of FilePos_Stru with the same types.
    /// </summary>
    public int id;
    public string name;
    public int format;
}
//###################################################################
public struct BaseFieldsStruct
{
    public string name;
    /// <summary>
    /// wd is an int and wdTyp a string, and no code here ties one to the other.
    /// </summary>
    public int wd;
    public string wdTyp;
    /// <summary>
    /// us is a flag for whether the base field is in use.
    /// </summary>
    public bool us;
}
namespace LanveRa
{
    //###################################################################
    public delegate void tcpCallback(string host, int port, int num, int proc_num);
}
