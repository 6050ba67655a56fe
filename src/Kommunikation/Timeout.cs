using System;

namespace Common
{
    /// <summary>
    /// Bildet Zeitschritt für Zeitüberwachungen
    /// </summary>
    public class Timeout
    {
        /// <summary>Zeitpunkt des Starts der Zeit</summary>
        public DateTime start { get; private set; }
        /// <summary>Einzuhaltende Zeit</summary>
        public TimeSpan timeout { get; private set; }
        /// <summary>Fügt die Zeitspanne <c>timeout</c> auf Start hinzu.
        /// Kann für Ablaufpläne benutzt werden.</summary>
        public void AddInterval()
        {
            // Moving start by exactly one interval keeps a periodic schedule free of drift. With
            // 10 s, the deadlines stay at 10, 20 and 30 s after the first start even when a step
            // runs late.
            start = start + timeout;
        }

        /// <summary>Startet die Zeitüberwachung mit der Zeitspanne <paramref name="timeout"/>.</summary>
        public Timeout(TimeSpan timeout)
        {
            konstructor(timeout);
        }
        /// <summary>Startet die Zeitüberwachung mit <paramref name="seconds"/> Sekunden.</summary>
        public Timeout(double seconds)
        {
            konstructor(TimeSpan.FromSeconds(seconds));
        }
        /// <summary>
        /// Both constructors start the clock at creation. DateTime.Now is local wall-clock time, so
        /// changes to the system clock shift the remaining time.
        /// </summary>
        private void konstructor(TimeSpan timeoutspan)
        {
            this.start = DateTime.Now;
            this.timeout = timeoutspan;
        }
        /// <summary>Liefert die noch übrige Zeit.</summary>
        public TimeSpan Restzeit => (start + timeout) - DateTime.Now;

        /// <summary>Liefert die noch übrige Zeit mindestens aber <paramref name="mindestens"/> Zeit.</summary>
        /// <param name="mindestens">Liefert mindestens diese Zeit zurück.</param>
        public TimeSpan  GetRestzeitAberMindestens(TimeSpan mindestens)
        {
            // Returns the greater of the remaining time and the minimum. After expiry the
            // remaining time is negative.
            TimeSpan ret = Restzeit;
            if (ret < mindestens)
            {
                return mindestens;
            }
            return ret;
        }

        /// <summary>Liefert <c>true</c> zurück wenn die Zeit abgelaufen ist.</summary>
        public bool HasExpired()
        {
            return HasExpired(out _);
        }
        /// <summary>Liefert <c>true</c> zurück wenn die Zeit abgelaufen ist.
        /// Liefert die noch übrige Zeit in <paramref name="remaining"/>.</summary>
        public bool HasExpired(out TimeSpan remaining)
        {
            // A remaining time of exactly zero counts as expired.
            remaining = (this.start + this.timeout) - DateTime.Now;
            if (remaining <= TimeSpan.FromSeconds(0))
            {
                return true;
            }
            return false;
        }
        /// <summary>Löst eine <c>TimeoutException(message)</c> aus
        /// falls die Zeit abgelaufen ist.</summary>
        public void ExceptOnExpired(string message)
        {
            ExceptOnExpired(message, out _);
        }
        /// <summary>Löst eine <c>TimeoutException(message)</c> aus
        /// falls die Zeit abgelaufen ist.
        /// Liefert die noch übrige Zeit in <paramref name="remaining"/>.</summary>
        public void ExceptOnExpired(string message, out TimeSpan remaining)
        {
            if (HasExpired(out remaining))
            {
                // A null message gives the default message of TimeoutException.
                if(message != null)
                {
                    throw new TimeoutException(message);
                }
                else
                {
                    throw new TimeoutException();
                }
            }
        }
        /// <summary>Setzt die Zeit auf Jetzt zurück.  Der Timeout kann dann neu beginnen.</summary>
        public void Reset()
        {
            // Keeps the timeout span and only restarts the clock from now.
            start = DateTime.Now;
        }
    }
}
