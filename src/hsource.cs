/*
 * Models a flow source in a SharpCircuit network whose source current is the square of a flux
 * value, regulated against a pressure limit. The constructor connects a current source to an
 * internal resistor, whose output is the source's output, and to a security resistor of RINF tied
 * to the given ground. Each Process call reads the resistor's pressure, updates flux by PID or by
 * a proportional step, and writes flux squared back to the source.
 */
using System;
using System.Linq;
using PidController;
using SharpCircuit;
using SharpCircuit.src;
using UnityEngine;
using static SharpCircuit.src.hcste;
using static SharpCircuit.src.zsimsetup;

    internal class hsource
    {
        public double flux;
        private double fluxmax;
        private double maxpression;
        private double pression;
	public Resistor R;
	
	public CurrentSource S;
	public Resistor SR;
	

	PidController.PidController pid;
	

	
        public uint userparam;
        double settime;
        double lasttime;

        public hsource(Circuit sim,double c, double maxp, Ground reserveh,uint userparam )
	{
            this.userparam = userparam;
            fluxmax = c;
            flux = c;
            pression = maxp;
            maxpression = maxp;
	    S = sim.Create<CurrentSource>();
	    S.setname("current source for hsource");
	    R = sim.Create<Resistor>();
	    R.setname("internal resistor for hsource");
	    SR=sim.Create<Resistor>();
	    SR.setname("internal security resistor for hsource");
	    S.sourceCurrent = c*c;
	    sim.Connect(S.leadOut, R.leadIn);
	    SR.resistance = RINF;
	    sim.Connect(S.leadOut, SR.leadIn);
            sim.Connect(SR.leadOut, reserveh.leadIn);
	    
	    if (usepidforh)
	    {
                pid = new PidController.PidController(1.0e-8, 1.0e-7, 1.0e-7, Math.Sqrt(fluxmax), 1.0e-3);
                R.resistance = 1.0e-3;
                lasttime = Program.ges;
            }
	    else
	    {
                R.resistance = REPSILON;
            }

        }

        /// <summary>
        /// Must equal the array length from getpersistentdata: three own values plus each part's
        /// own length.
        /// </summary>
        public int getpersistentdatalength()
        {
            int l = 3;
            l += S.getpersistentdatalength();
            l += R.getpersistentdatalength();
            l += SR.getpersistentdatalength();
            return l;
        }
        public double[] getpersistentdata()
        {
            double[] owndata = new double[] { flux, maxpression, fluxmax };
            double[] sdata = S.getpersistentdata();
            double[] rdata = R.getpersistentdata();
            double[] srdata = SR.getpersistentdata();

            return owndata.Concat(sdata).Concat(rdata).Concat(srdata).ToArray();
        }
        /// <summary>
        /// Slices are read in the same S, R, SR order they were written; flux and source current
        /// are then reset from fluxmax, so mainly the parts' data carries over.
        /// </summary>
        public void setpersistentdata(double[] P)
        {
            flux = P[0];
            int index = 3;
            int length = S.getpersistentdatalength();
            S.setpersistentdata(P.Skip(index).Take(length).ToArray());
            index += length;
            length = R.getpersistentdatalength();
            R.setpersistentdata(P.Skip(index).Take(length).ToArray());
            index += length;
            length = SR.getpersistentdatalength();
            SR.setpersistentdata(P.Skip(index).Take(length).ToArray());
            S.sourceCurrent = fluxmax * fluxmax;
            flux = fluxmax; //réinitialiser le comportement interne
            settime = Program.ges;
        }
        public void set(double maxflux, double maxp) {
            fluxmax = maxflux;
            maxpression = maxp; }

            public double getsetedflux() { return S.sourceCurrent; }
        /// <summary>
        /// Takes the root of the resistor's current to undo the squaring used for the source
        /// current.
        /// </summary>
        public double getflux() { return Math.Sqrt(R.getCurrent()); }

        public double getpression() { return R.getpression(1); }
        public Circuit.Lead leadin()
	    { return S.leadIn;
	    }
        public double leadin_volt()
        {
            return S.lead_volt[0];
        }
        public double leadout_volt() { return S.lead_volt[1]; }
        public Circuit.Lead leadout()
        {
            return R.leadOut;
        }
        /// <summary>
        /// Signed square keeps the sign of the PID output, e.g. -3 gives -9 and 3 gives 9.
        /// </summary>
        double mypow(double v) { if(v<0) return -(v * v);  return v * v; }
        void Processwpid(double es)
	{


	
	lasttime = Program.ges;
	
	
	//los tiempos estan en s
	pid.SetPoint = maxpression;
	pid.ProcessVariable = R.getpression(1);
	pid.GainIntegral = 1.0e+1;
	pid.GainProportional = 1.0e-5;
	pid.GainDerivative = 1.0e-8;
	double pidcontrol;
	// Above the set point the time step given to the controller is scaled by 1000.
	if (pid.ProcessVariable > maxpression)
	{ pidcontrol=pid.ControlVariable(es*1000); }
	else
	{ pidcontrol=pid.ControlVariable(es); }
	
	S.sourceCurrent = mypow(pidcontrol);

}
        static double itercoef = 5000;
        public void Process(double es)
	{
		if (usepidforh) {Processwpid(es); return;}
		
		
		pression=R.getpression(1);
        double maxpressionperflux2 = maxpression/ (fluxmax*fluxmax);
        // With maxpression 1 and fluxmax 8 the ratio is 1/64 = 0.015625, so itercoef is exactly
        // 50000; it scales with maxpression over fluxmax squared.
        itercoef= 50000 * maxpressionperflux2/ 0.015625;
        if (pression > maxpression*2.0) pression = maxpression*2.0;
        // When maxpression is not positive, flux and source current stay unchanged.
        if (maxpression>0.0)
        {
            
            if (pression > maxpression)
            {
                
                // Example: maxpression 1, itercoef 50000, pressure 1.5, es 0.001 gives is0 =
                // 0.5/500 = 0.001 and a flux drop of 0.5; a negative result becomes AEPSILON.
                double is0 = ((pression - maxpression ) /( itercoef/(100* maxpression))) ;
                flux-= is0*es* 500000;
                if (flux < 0) flux =AEPSILON;
            }
           // Below the limit flux grows, e.g. pressure 0.5 gives a rise of 0.005 at es 0.001; zero
           // flux is lifted to AEPSILON and flux at fluxmax stays pinned.
           if (pression < maxpression)
               if(  flux < fluxmax)
                    if (flux == 0)  flux = AEPSILON;
                    else
                    {
                        double is0 = ((maxpression - pression) / (itercoef*(maxpression)));
                        flux+=is0*es* 500000;
                    }
               else
                   flux = fluxmax;

            S.sourceCurrent = flux * flux;
            Debug.Log(flux);
                   
            
		}

	}
    }
