/*
 * Keeps the best sector and lap times for each car and track in a table keyed by "car;track". Each
 * entry is an array of eight TimeSpans: slots 0–3 hold the best possible sectors, and slots 4–7
 * hold the best lap's splits, the last slot being the lap time. loadLapTimes fills the table from
 * laptimes.csv, updateLapTimes writes an entry, getLapTimes reads one, and saveLapTimes writes the
 * whole table back to the same file. reset empties only the table in memory.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using log4net;

namespace Live_for_G15.Model
{
	class LapTimes
	{
		public void loadLapTimes()
		{
			try
			{
				if (File.Exists(laptimes_filename))
				{
					if (log.IsDebugEnabled)
					{
						log.Debug("Loading lap times from:"+laptimes_filename);
					}
					try
					{
						Hashtable tempHash=new Hashtable();

						using(StreamReader input = new StreamReader(laptimes_filename))
						{
							string line;
							while ((line=input.ReadLine())!=null)
							{
								// Lines starting with # are comments, such as the header line that
								// saveLapTimes writes.
								if(line.StartsWith("#"))
								{
									continue;
								}
								if(line.Trim().Length==0)
								{
									continue;
								}
								TimeSpan[] bestsplits=new TimeSpan[4];
								TimeSpan[] bestlaps=new TimeSpan[4];
								string[] termsOfData = line.Split(';');
								if(termsOfData!=null)
								{
									// Only lines with exactly ten fields (car, track, eight times)
									// that all parse are used; other lines are skipped without a message.
									if(termsOfData.Length==10)
									{
										string car=termsOfData[0];
										string track=termsOfData[1];
										int i;
										for(i=0;i<4;i++)
										{
											if (log.IsDebugEnabled)
											{
												log.Debug("Trying to parse times:"+termsOfData[i+2]+" and "+termsOfData[i+6]);
											}
											// Stored times have no hour part, so "0:" is prefixed:
											// "1:23.456" becomes "0:1:23.456", which is read as 0
											// hours, 1 minute and 23.456 seconds. Fields 2–5 fill
											// the sector slots and fields 6–9 fill the lap slots.
											// The first pair that fails to parse ends the loop
											// with i below 4.
											if(!TimeSpan.TryParse("0:"+termsOfData[i+2], out bestsplits[i])
												|| !TimeSpan.TryParse("0:"+termsOfData[i+6], out bestlaps[i]))
											{
												break;
											}
										}
										// i reaches 4 only when all eight times parsed.
										if(i==4)
										{
											// A later line for the same car and track overwrites
											// the times of an earlier one.
											updateLapTimes(tempHash,car,track,bestsplits,bestlaps);
										}
									}
								}
							}
							// The table is swapped in only after the whole file was read; a read
							// error throws to the catch below and keeps the previous table.
							hashLapTimes=tempHash;
							input.Close();
						}
					}
					catch(Exception e)
					{
						log.Fatal("Stored laptimes could not be read due to:"+e, e);
					}
				}
				else
				{
					if (log.IsInfoEnabled)
					{
						log.Info("No laptimes stored (or laptime persistence is false)");
					}
				}
			}
			catch(Exception exc)
			{
				log.Fatal("Caught unexpected exception, unable to save laptimes: "+exc, exc);
			}

		}



		public void updateLapTimes(string car, string racetrack, TimeSpan[] bestPossible, TimeSpan[] bestLap)
		{
			updateLapTimes(hashLapTimes, car, racetrack, bestPossible, bestLap);
		}
		/// <summary>
		/// Only the first four entries of each array are used, so both arrays must hold at least
		/// four, or Array.Copy throws. An existing entry keeps its array object and has its
		/// contents overwritten, so an array already returned by getLapTimes shows the new times.
		/// </summary>
		private void updateLapTimes(Hashtable timesTable, string car, string racetrack, TimeSpan[] bestPossible, TimeSpan[] bestLap)
		{
			string carKey=car+";"+racetrack;
			if(! timesTable.ContainsKey(carKey))
			{
				// we don't know this car - racetrack combination, create it!
				timesTable[carKey]=new TimeSpan[8];
			}
			TimeSpan[] times=(TimeSpan[])timesTable[carKey];
			Array.Copy(bestPossible,0,times,0,4);
			Array.Copy(bestLap,0,times,4,4);

		}

		public void saveLapTimes()
		{
			// With an empty table nothing is written, so the file already on disk is left as it
			// is.
			if(hashLapTimes.Count>0)
			{
				if (log.IsInfoEnabled)
				{
					log.Info("Saving lap times to:"+laptimes_filename);
				}
				try
				{
					if(File.Exists(laptimes_filename))
					{
						File.Delete(laptimes_filename);
					}
					using(StreamWriter output = new StreamWriter(laptimes_filename))
					{
						output.WriteLine("#Carname;Trackname;Best possible sector 1;Best possible sector 2;Best possible sector 3;Best possible sector 4;Best lap split 1;Best lap split 2;Best lap split 3;Best lap time");
						foreach(string key in hashLapTimes.Keys)
						{
							string line=key;
							TimeSpan[] times=(TimeSpan[])hashLapTimes[key];
							foreach(TimeSpan ti in times)
							{
								// Each time is written as minutes, seconds and milliseconds, e.g.
								// 1:23.456, the same form that loadLapTimes reads back after
								// prefixing "0:".
								line+=";"+string.Format("{0:0}:{1:00}.{2:000}", ti.Minutes, ti.Seconds, ti.Milliseconds);
							}
							if (log.IsDebugEnabled)
							{
								log.Debug("Lap times recorded:"+line);
							}
							output.WriteLine(line);
						}
						output.Close();
					}
				}
				catch(Exception exc)
				{
					log.Fatal("Caught unexpected exception, unable to save laptimes: "+exc, exc);
				}
			}
		}
		
		private Hashtable hashLapTimes=new Hashtable();
		
		/// <summary>
		/// For a known pair this returns the stored array itself, not a copy. Otherwise it returns
		/// a new array of eight zero times, which is not added to the table.
		/// </summary>
		public TimeSpan[] getLapTimes(string car, string racetrack)
		{
			string carKey=car+";"+racetrack;
			if(hashLapTimes.ContainsKey(carKey))
			{
				return (TimeSpan[])hashLapTimes[carKey];
			}
			// zero times if not otherwise known
			TimeSpan[] ret=new TimeSpan[8];
			ret[0]=new TimeSpan(0);
			ret[1]=new TimeSpan(0);
			ret[2]=new TimeSpan(0);
			ret[3]=new TimeSpan(0);
			ret[4]=new TimeSpan(0);
			ret[5]=new TimeSpan(0);
			ret[6]=new TimeSpan(0);
			ret[7]=new TimeSpan(0);
			return ret;
		}
		
		private String laptimes_filename="laptimes.csv";
		public void reset()
		{
			hashLapTimes=new Hashtable();
		}
		
		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
	}
}
