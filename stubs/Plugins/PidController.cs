// Small working replacement of a third-party asset (a PID controller).
using System;

namespace PidController
{
    /// <summary>
    /// error = SetPoint - ProcessVariable; output = P*error + I-term - D*(change of ProcessVariable)/dt,
    /// clamped to [outputMin, outputMax]. The I-term accumulates GainIntegral*error*dt and is held
    /// within the same bounds, so it does not wind up.
    /// </summary>
    public class PidController
    {
        readonly double outputMax, outputMin;
        double processVariable, lastProcessVariable, integralTerm;
        bool hasLast;

        public PidController(double gainProportional, double gainIntegral, double gainDerivative, double outputMax, double outputMin)
        {
            GainProportional = gainProportional;
            GainIntegral = gainIntegral;
            GainDerivative = gainDerivative;
            this.outputMax = outputMax;
            this.outputMin = outputMin;
        }

        public double GainProportional { get; set; }
        public double GainIntegral { get; set; }
        public double GainDerivative { get; set; }
        public double SetPoint { get; set; }

        public double ProcessVariable
        {
            get => processVariable;
            set
            {
                // The first reading is its own previous one, so the derivative does not kick.
                lastProcessVariable = hasLast ? processVariable : value;
                processVariable = value;
                hasLast = true;
            }
        }

        /// <summary>timeSinceLastUpdate in seconds; 0 or less leaves the integral and derivative out.</summary>
        public double ControlVariable(double timeSinceLastUpdate)
        {
            double error = SetPoint - ProcessVariable;
            double derivative = 0;
            if (timeSinceLastUpdate > 0)
            {
                integralTerm = Clamp(integralTerm + GainIntegral * error * timeSinceLastUpdate);
                derivative = GainDerivative * (ProcessVariable - lastProcessVariable) / timeSinceLastUpdate;
            }
            lastProcessVariable = ProcessVariable;
            return Clamp(GainProportional * error + integralTerm - derivative);
        }

        double Clamp(double v) => Math.Max(outputMin, Math.Min(outputMax, v));
    }
}
