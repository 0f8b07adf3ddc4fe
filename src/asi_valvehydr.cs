#define y_unity
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;
using AppDomain = System.AppDomain;
using UnityEngine.SceneManagement;
using static lorvenor.asi;

partial class asi_valvehydr : lorvenor.asi.asiobj
 {
  void run(int iEllapsed,ref double[] matrixin,ref double[] matrixout,ref int[] matrixwrite)
   {
   int bool1,bool2,i;
   if (D.proportionnal___!=1 && D.proportionnal___!=2)
    {
      bool1=0;bool2=0;i=0;
      // Mechanical drive kinds 14, 15 and 16 probe a 12x12 box centred on the side-1 mechanical
      // anchor, i.e. from x-6 to x+6 and from y-6 to y+6. Kind 14 activates on connection alone;
      // kind 15 needs parameter 100 of the connected part to be positive and kind 16 needs it to
      // be negative.
      if (D.drive1___==14||D.drive1___==15||D.drive1___==16) 
        {lorvenor.asi.Rect r=new lorvenor.asi.Rect();int c1=D.mec2apos1x___,c2=D.mec2apos1y___;r.left=c1-6;r.top=c2-6;r.right=c1+6;r.bottom=c2+6;
                           uint iMecCon=0;
                            if (ismecconnexiontrue___(ref r,D.num___,ref iMecCon))
                             {
                              object o=0;bool ob=false;
                              i=0;
                              if (D.drive1___==14) 
                               {
                                i=1;
                               }
                              else if (getsonparameter___(iMecCon,100,ref o,ref ob))
                               {
                                if (D.drive1___==15)
                                 {
                                  if (ob)
                                    if ((int)o>0) i=1;
                                 }
                                else if (ob)
                                 {
                                  if ((int)o<0) i=1;
                                 }
                               }
                             }
       }
      // Drive kind 10 writes the spool state straight from the variable's value: any non-zero
      // value gives 1, zero gives 0. This happens before the model-based decision, which may then
      // overwrite it.
      if (D.drive1___==10)
        if (D.drive1elecmecsymbol___[0]!=0x00) {int toto1=0;if (quickvarread(D.drive1elecmecsymbol___,ref toto1)) D.etat___=(toto1!=0)?1u:0u;}
      if ((D.drive1___==12 && D.drive1elecmecsymbol___[0]!=0x00)||D.drive1___==4||D.drive1___==13||D.drive1___==11||D.drive1___==5||D.drive1___==14||D.drive1___==15||D.drive1___==16||D.drive1___==8||D.drive1___==9) 
       {
        // The quickread flag is cleared each cycle and set only on a successful read; if a read
        // fails, the last read value is kept.
        D.quickread1___=0;
        if (D.drive1elecmecsymbol___[0]!=0x00) 
         {int t_e=0;
          if (quickvarread(D.drive1elecmecsymbol___,ref t_e))
           {D.quickread1___=1;D.drive1elecmecvalue___=t_e;}
         }
         // The variable i carries the mechanical result from the block above; it is reset to 0
         // before each side's probe.
         if (i!=0 || D.drive1elecmecvalue___!=0) bool1=1;
         else if (D.drive2___==1 || D.driveb2___==1||D.drive2___==18 || D.driveb2___==18) if (D.model___!=1 && D.model___!=4 && D.model___!=6 && D.model___!=8 && D.model___!=7) bool2=1;
       }
      if (D.drive1___==3 || D.drive1___==8 || D.drive1___==6) 
        {
        // Pneumatic drive kinds 3, 8 and 6 activate when the pressure is at or above the
        // threshold; kinds 7 and 9 further down use the inverse, activating below the threshold.
        if (matrixin[D.pneucmdpos1___]>=D.seuilpneu1A___) 
         {
          D.drive1pneuvalue___=1;bool1=1;
         }
         else 
         {
          D.drive1pneuvalue___=0;
          if (D.drive2___==1 || D.driveb2___==1||D.drive2___==18 || D.driveb2___==18) if (D.model___!=1 && D.model___!=4 && D.model___!=8 && D.model___!=6&& D.model___!=7) bool2=1;
         }
       }
      if (D.drive1___==12 && D.drive1elecmecsymbol___[0]==0x00)
        {
         // The coil is driven by the voltage difference across its two terminals, and a magnitude
         // of 12 or more energises it, whatever the polarity. For example, inputs of 24 and 12
         // give a difference of 12, which energises the coil.
         double o=matrixin[D.eleccmdpos1___]-matrixin[D.eleccmdpos1___+1];
         // Each terminal indicator lights on its own at 12 or more, independently of the
         // difference between them.
         D.visuelec21___=(matrixin[D.eleccmdpos1___]>=12)?1u:0u;
         D.visuelec31___=(matrixin[D.eleccmdpos1___+1]>=12)?1u:0u;
         // The coil is evaluated and the terminals loaded only while yengine_e is 0; otherwise the
         // last coil value is reused.
         if (D.yengine_e___==0)
          {
          if (Math.Abs(o)>=12) 
            {
              D.drive1elecmecvalue___=1;bool1=1;
            }
          else
           {
            D.drive1elecmecvalue___=0;
            if (D.drive2___==1 || D.driveb2___==1||D.drive2___==18 || D.driveb2___==18) if (D.model___!=1 && D.model___!=4 && D.model___!=8 && D.model___!=6 && D.model___!=7) bool2=1;
           }
          // Each terminal is pulled 10% toward the other, modelling the coil as a load between
          // them. For example, 24 and 0 become 21.6 and 2.4.
          matrixout[D.eleccmdpos1___]=(matrixin[D.eleccmdpos1___]*9+matrixin[D.eleccmdpos1___+1])/10;
          matrixout[D.eleccmdpos1___+1]=(matrixin[D.eleccmdpos1___+1]*9+matrixin[D.eleccmdpos1___])/10;
          matrixwrite[D.eleccmdpos1___]=1;
          matrixwrite[D.eleccmdpos1___+1]=1;
          }
         else if (D.drive1elecmecvalue___==1) bool1=1;
         else if (D.drive2___==1 || D.driveb2___==1|| D.drive2___==18 || D.driveb2___==18) if (D.model___!=1 && D.model___!=4 && D.model___!=8  && D.model___!=6 && D.model___!=7) bool2=1;
        }  
      if (D.drive1___==7 || D.drive1___==9) 
        {
        if (matrixin[D.pneucmdpos1___]<D.seuilpneu1A___) 
         {
          D.drive1pneuvalue___=1;bool1=1;
         }
         else 
         {
          D.drive1pneuvalue___=0;
          if (D.drive2___==1 || D.driveb2___==1||D.drive2___==18 || D.driveb2___==18) if (D.model___!=1 && D.model___!=4 && D.model___!=6 && D.model___!=8 && D.model___!=7) bool2=1;
         }
       }   
       
       
       i=0;
       // Only kind 14 is tested here, so for drive2 the kind 15 and 16 branches inside never run.
       if (D.drive2___==14) 
         {lorvenor.asi.Rect r=new lorvenor.asi.Rect();int c1=D.mec2apos2x___,c2=D.mec2apos2y___;r.left=c1-6;r.top=c2-6;r.right=c1+6;r.bottom=c2+6;
                           uint iMecCon=0;
                            if (ismecconnexiontrue___(ref r,D.num___,ref iMecCon))
                             {
                              object o=0;bool ob=false;
                              i=0;
                              if (D.drive2___==14) 
                               {
                                i=1;
                               }
                              else if (getsonparameter___(iMecCon,100,ref o,ref ob))
                               {
                                if (D.drive2___==15)
                                 {
                                  if (ob)
                                    if ((int)o>0) i=1;
                                 }
                                else if (ob)
                                 {
                                  if ((int)o<0) i=1;
                                 }
                               }
                             }
        }
       if ((D.drive2___==12 && D.drive2elecmecsymbol___[0]!=0x00)||D.drive2___==4||D.drive2___==11||D.drive2___==13||D.drive2___==5||D.drive2___==14||D.drive2___==15||D.drive2___==16||D.drive2___==8||D.drive2___==9) 
         {
          D.quickread2___=0;
          if (D.drive2elecmecsymbol___[0]!=0x00)  
            {int t_e=0;
              if (quickvarread(D.drive2elecmecsymbol___,ref t_e)) 
               {D.quickread2___=1;D.drive2elecmecvalue___=t_e;
               }
               }
             if (i!=0 || D.drive2elecmecvalue___!=0) bool2=1;
             else if (D.drive1___==1 || D.driveb1___==1||D.drive1___==18 || D.driveb1___==18) if (D.model___!=1 && D.model___!=4 && D.model___!=6 && D.model___!=8 && D.model___!=7) bool1=1;
         }
       if (D.drive2___==3 || D.drive2___==6 || D.drive2___==8) 
        {
         if (matrixin[D.pneucmdpos2___]>=D.seuilpneu2A___) 
          {
           D.drive2pneuvalue___=1;bool2=1;
          }
         else 
          {
           D.drive2pneuvalue___=0;
           if (D.drive1___==1 || D.driveb1___==1||D.drive1___==18 || D.driveb1___==18) if (D.model___!=1 && D.model___!=4 && D.model___!=6 && D.model___!=8 && D.model___!=7) bool1=1;
          }
        }
       if (D.drive2___==12 && D.drive2elecmecsymbol___[0]==0x00)
         {
          double o=matrixin[D.eleccmdpos2___]-matrixin[D.eleccmdpos2___+1];
          D.visuelec22___=(matrixin[D.eleccmdpos2___]>=12)?1u:0u;
          D.visuelec32___=(matrixin[D.eleccmdpos2___+1]>=12)?1u:0u;
          if (D.yengine_e___==0)
           {
           if (Math.Abs(o)>=12) 
            {
             D.drive2elecmecvalue___=1;bool2=1;
            }
           else
            {
             D.drive2elecmecvalue___=0;
             if (D.drive1___==1 || D.driveb1___==1||D.drive1___==18 || D.driveb1___==18) if (D.model___!=1 && D.model___!=4 && D.model___!=6 && D.model___!=8 && D.model___!=7) bool1=1;
            }
           matrixout[D.eleccmdpos2___]=(matrixin[D.eleccmdpos2___]*9+matrixin[D.eleccmdpos2___+1])/10;
           matrixout[D.eleccmdpos2___+1]=(matrixin[D.eleccmdpos2___+1]*9+matrixin[D.eleccmdpos2___])/10;
           matrixwrite[D.eleccmdpos2___]=1;
           matrixwrite[D.eleccmdpos2___+1]=1;
           }
           else if (D.drive2elecmecvalue___==1)bool2=1;
           else if (D.drive1___==1 || D.driveb1___==1||D.drive1___==18 || D.driveb1___==18) if (D.model___!=1 && D.model___!=4 && D.model___!=6 && D.model___!=8 && D.model___!=7) bool1=1;
         }
       if (D.drive2___==7 || D.drive2___==9) 
        {
         if (matrixin[D.pneucmdpos2___]<D.seuilpneu2A___) 
          {
           D.drive2pneuvalue___=1;bool2=1;
          }
         else 
          {
           D.drive2pneuvalue___=0;
           if (D.drive1___==1 || D.driveb1___==1||D.drive1___==18 || D.driveb1___==18) if (D.model___!=1 && D.model___!=4 && D.model___!=6 && D.model___!=8 && D.model___!=7) bool1=1;
          }
        }
        
        
       i=0;
       // As for drive2, only kind 14 reaches this probe.
       if (D.driveb1___==14) 
         {lorvenor.asi.Rect r=new lorvenor.asi.Rect();int c1=D.mec2bpos1x___,c2=D.mec2bpos1y___;r.left=c1-6;r.top=c2-6;r.right=c1+6;r.bottom=c2+6;
                           uint iMecCon=0;
                            if (ismecconnexiontrue___(ref r,D.num___,ref iMecCon))
                             {
                              object o=0;bool ob=false;
                              i=0;
                              if (D.driveb1___==14) 
                               {
                                i=1;
                               }
                              else if (getsonparameter___(iMecCon,100,ref o,ref ob))
                               {
                                if (D.driveb1___==15)
                                 {
                                  if (ob)
                                    if ((int)o>0) i=1;
                                 }
                                else if (ob)
                                 {
                                  if ((int)o<0) i=1;
                                 }
                               }
                             }
         }
       if (D.driveb1___==4||D.driveb1___==13||D.driveb1___==11||D.driveb1___==5||D.driveb1___==14||D.driveb1___==15||D.driveb1___==16||D.driveb1___==8||D.driveb1___==9) 
        {
         D.quickreadb1___=0;
         if (D.driveb1elecmecsymbol___[0]!=0x00)  
           {int t_e=0;
            if (quickvarread(D.driveb1elecmecsymbol___,ref t_e)) 
             {D.quickreadb1___=1;D.driveb1elecmecvalue___=t_e;
             }
             }
           if (i!=0 || D.driveb1elecmecvalue___!=0) bool1=1;
           else if (D.driveb2___==1 || D.drive2___==1||D.driveb2___==18 || D.drive2___==18) if (D.model___!=1 && D.model___!=4 && D.model___!=6 && D.model___!=8 && D.model___!=7&& D.lastevent___!=2) bool2=1;
        }
       if (D.driveb1___==3 || D.driveb1___==8 || D.driveb1___==6) 
        {
         if (matrixin[D.pneucmdposb1___]>=D.seuilpneu1B___) 
          {
           D.driveb1pneuvalue___=1;bool1=1;
          }
         else 
          {
           D.driveb1pneuvalue___=0;
           if (D.driveb2___==1 || D.drive2___==1||D.driveb2___==18|| D.drive2___==18) if (D.model___!=1 && D.model___!=4 && D.model___!=6 && D.model___!=8 && D.model___!=7) bool2=1;
          }
        }
       if (D.driveb1___==12)
        {
         double o=matrixin[D.eleccmdposb1___]-matrixin[D.eleccmdposb1___+1];
         D.visuelecb21___=(matrixin[D.eleccmdposb1___]>=12)?1u:0u;
         D.visuelecb31___=(matrixin[D.eleccmdposb1___+1]>=12)?1u:0u;
         if (D.yengine_e___==0)
          {
          if (Math.Abs(o)>=12) 
           {
             D.driveb1elecmecvalue___=1;bool1=1;
           }
         else
          {
           D.driveb1elecmecvalue___=0;
           if (D.driveb2___==1 || D.drive2___==1||D.driveb2___==18|| D.drive2___==18) if (D.model___!=1 && D.model___!=4 && D.model___!=6 && D.model___!=8 && D.model___!=7) bool2=1;
          }
         matrixout[D.eleccmdposb1___]=(matrixin[D.eleccmdposb1___]*9+matrixin[D.eleccmdposb1___+1])/10;
         matrixout[D.eleccmdposb1___+1]=(matrixin[D.eleccmdposb1___+1]*9+matrixin[D.eleccmdposb1___])/10;
         matrixwrite[D.eleccmdposb1___]=1;
         matrixwrite[D.eleccmdposb1___+1]=1;
         }
         else if (D.driveb1elecmecvalue___==1) bool1=1;
         else if (D.driveb2___==1 || D.drive2___==1||D.driveb2___==18|| D.drive2___==18) if (D.model___!=1 && D.model___!=4 && D.model___!=6 && D.model___!=8 && D.model___!=7) bool2=1;
        }  
      if (D.driveb1___==7 || D.driveb1___==9) 
        {
        if (matrixin[D.pneucmdposb1___]<D.seuilpneu1B___) 
         {
          D.driveb1pneuvalue___=1;bool1=1;
         }
         else 
         {
          D.driveb1pneuvalue___=0;
          if (D.driveb2___==1 || D.drive2___==1||D.driveb2___==18|| D.drive2___==18) if (D.model___!=1 && D.model___!=4 && D.model___!=6 && D.model___!=8 && D.model___!=7) bool2=1;
         }
       }   
       
       i=0;
       // As for drive2, only kind 14 reaches this probe.
       if (D.driveb2___==14) 
         {lorvenor.asi.Rect r=new lorvenor.asi.Rect();int c1=D.mec2bpos2x___,c2=D.mec2bpos2y___;r.left=c1-6;r.top=c2-6;r.right=c1+6;r.bottom=c2+6;
                           uint iMecCon=0;
                            if (ismecconnexiontrue___(ref r,D.num___,ref iMecCon))
                             {
                              object o=0;bool ob=false;
                              i=0;
                              if (D.driveb2___==14) 
                               {
                                i=1;
                               }
                              else if (getsonparameter___(iMecCon,100,ref o,ref ob))
                               {
                                if (D.driveb2___==15)
                                 {
                                  if (ob)
                                    if ((int)o>0) i=1;
                                 }
                                else if (ob)
                                 {
                                  if ((int)o<0) i=1;
                                 }
                               }
                             }
          }
       if (D.driveb2___==4 ||D.driveb2___==11||D.driveb2___==13||D.driveb2___==5||D.driveb2___==14||D.driveb2___==15||D.driveb2___==16||D.driveb2___==8||D.driveb2___==9) 
         {
          D.quickreadb2___=0;
          if (D.driveb2elecmecsymbol___[0]!=0x00)  
            {int t_e=0;
              if (quickvarread(D.driveb2elecmecsymbol___,ref t_e)) 
                {D.quickreadb2___=1;D.driveb2elecmecvalue___=t_e;
                }
                }
             if (i!=0 || D.driveb2elecmecvalue___!=0) bool2=1;
             else if (D.driveb1___==1 || D.drive1___==1||D.driveb1___==18 || D.drive1___==18) if (D.model___!=1 && D.model___!=4 && D.model___!=6 && D.model___!=8 && D.model___!=7&& D.lastevent___!=2) bool1=1;
         }
       if (D.driveb2___==3 || D.driveb2___==6 || D.driveb2___==8) 
        {
         if (matrixin[D.pneucmdposb2___]>=D.seuilpneu2B___) 
          {
           D.driveb2pneuvalue___=1;bool2=1;
          }
         else 
          {
           D.driveb2pneuvalue___=0;
           if (D.driveb1___==1 || D.drive1___==1||D.driveb1___==18 || D.drive1___==18) if (D.model___!=1 && D.model___!=4 && D.model___!=6 && D.model___!=8 && D.model___!=7)bool1=1;
          }
        }
       if (D.driveb2___==12)
        {
         double o=matrixin[D.eleccmdposb2___]-matrixin[D.eleccmdposb2___+1];
         D.visuelecb22___=(matrixin[D.eleccmdposb2___]>=12)?1u:0u;
         D.visuelecb32___=(matrixin[D.eleccmdposb2___+1]>=12)?1u:0u;
         if (D.yengine_e___==0)
          {
          if (Math.Abs(o)>=12) 
           {
             D.driveb2elecmecvalue___=1;bool2=1;
           }
          else
           {
            D.driveb2elecmecvalue___=0;
            if (D.drive1___==1 || D.driveb1___==1||D.drive1___==18 || D.driveb1___==18) if (D.model___!=1 && D.model___!=4 && D.model___!=6 && D.model___!=8 && D.model___!=7) bool1=1;
           }
          matrixout[D.eleccmdposb2___]=(matrixin[D.eleccmdposb2___]*9+matrixin[D.eleccmdposb2___+1])/10;
          matrixout[D.eleccmdposb2___+1]=(matrixin[D.eleccmdposb2___+1]*9+matrixin[D.eleccmdposb2___])/10;
          matrixwrite[D.eleccmdposb2___]=1;
          matrixwrite[D.eleccmdposb2___+1]=1;
          }
          else if (D.driveb2elecmecvalue___==1)bool2=1;
          else if (D.drive1___==1 || D.driveb1___==1||D.drive1___==18 || D.driveb1___==18) if (D.model___!=1 && D.model___!=4 && D.model___!=6 && D.model___!=8 && D.model___!=7) bool1=1;
        }  
      if (D.driveb2___==7 || D.driveb2___==9) 
        {
        if (matrixin[D.pneucmdposb2___]<D.seuilpneu2B___) 
         {
          D.driveb2pneuvalue___=1;bool2=1;
         }
         else 
         {
          D.driveb2pneuvalue___=0;
          if (D.driveb1___==1 || D.drive1___==1||D.driveb1___==18 || D.drive1___==18) if (D.model___!=1 && D.model___!=4 && D.model___!=6 && D.model___!=8 && D.model___!=7) bool1=1;
         }
       }   
       
      if (D.model___==2 || D.model___==0 || D.model___==3 || D.model___==5)    
       {
       // Two-position models change state only when exactly one side is active; when both or
       // neither are active, etat keeps its value from the previous cycle.
       if (bool1!=0 && bool2==0) D.etat___=1u;
       if (bool2!=0 && bool1==0) D.etat___=0u;
       }
      if (D.model___==1 || D.model___==4 || D.model___==6 || D.model___==8 || D.model___==7)
        {
          if (bool1!=0 && bool2==0) D.etat___=1u;
          if (bool2!=0 && bool1==0) D.etat___=0u;
          // Only the three-position models (and model 8) have a centre state 2 to fall back to
          // when both sides are idle.
          if (bool1==0 && bool2==0)
           {
            // With neither side active, a three-position model falls back to etat 2 from position
            // 1 unless a side-1 drive is 19, 2 or 17 or any drive is 10; those drive kinds hold
            // the spool where it is instead of recentring it.
            if (D.drive1___!=19 && D.driveb1___!=19 && D.drive1___!=2 && D.driveb1___!=2 && D.drive1___!=10 && D.driveb1___!=10 && D.drive2___!=10 && D.driveb2___!=10 && D.drive1___!=17 && D.driveb1___!=17 && D.drive2___!=17 && D.driveb2___!=17 && D.etat___==1) D.etat___=2u;
            // Mirror of the rule above for side 2: from position 0 the spool recentres to 2 unless
            // a side-2 drive is 19, 2 or 17 or any drive is 10.
            if (D.drive2___!=19 && D.driveb2___!=19 && D.drive2___!=2 && D.driveb2___!=2 && D.drive2___!=10 && D.driveb2___!=10 && D.drive1___!=10 && D.driveb1___!=10 && D.drive2___!=17 && D.driveb2___!=17 && D.drive1___!=17 && D.driveb1___!=17 && D.etat___==0) D.etat___=2u;
           }     
        }
     }
    // The indicator and flow-routing steps below run even when the command block above is skipped,
    // so a proportional setting of 1 still lights port indicators and routes flow; only a setting
    // of 2 suppresses the indicators.
    if (D.proportionnal___!=2)
     {
     // A port indicator lights when its pressure entry is 800 or more; indicators are updated only
     // for the ports that the model actually has.
     if (matrixin[0]>=800) D.visuetat1___= 1;else D.visuetat1___=0;
     if (matrixin[1]>=800) D.visuetat2___= 1;else D.visuetat2___=0; 
     if (D.model___==0 || D.model___==1 || D.model___==3 || D.model___==4 || D.model___==5 || D.model___==6 || D.model___==8 || D.model___==7) 
       if (matrixin[2]>=800) D.visuetat3___= 1;else D.visuetat3___=0;  
     if (D.model___==3 || D.model___==4 || D.model___==5 || D.model___==6 || D.model___==8 || D.model___==7)  
      if (matrixin[3]>=800) D.visuetat4___= 1;else D.visuetat4___=0;   
     if (D.model___==5 || D.model___==6 || D.model___==8 || D.model___==7)  
      if (matrixin[4]>=800) D.visuetat5___= 1;else D.visuetat5___=0;    
      if (D.model___==7)  
      if (matrixin[5]>=800) D.visuetat6___= 1;else D.visuetat6___=0;    
     }
       switch (D.model___)
         {
          // Two-position models send any non-zero etat to valve1 and etat 0 to valve2.
          case 2:if (D.etat___!=0) runvalve2con___(iEllapsed,ref matrixin,ref matrixout,ref matrixwrite,(int)D.valve1___,ref D.internaletat1___,D.openprc1___);
                 else runvalve2con___(iEllapsed,ref matrixin,ref matrixout,ref matrixwrite,(int)D.valve2___,ref D.internaletat2___,D.openprc2___);
                 break;
          case 0:if (D.etat___!=0) runvalve3con___(iEllapsed,ref matrixin,ref matrixout,ref matrixwrite,(int)D.valve1___);
                 else runvalve3con___(iEllapsed,ref matrixin,ref matrixout,ref matrixwrite,(int)D.valve2___);
                 break; 
          case 1:switch (D.etat___)
                 {
                                case 0:runvalve3con___(iEllapsed,ref matrixin,ref matrixout,ref matrixwrite,(int)D.valve2___);
                                     break;
                                case 1:runvalve3con___(iEllapsed,ref matrixin,ref matrixout,ref matrixwrite,(int)D.valve1___);
                                     break; 
                                case 2:runvalve3con___(iEllapsed,ref matrixin,ref matrixout,ref matrixwrite,(int)D.valve3___);
                                     break;    
                  }
                  break;
          case 3:if (D.etat___!=0) runvalve4con___(iEllapsed,ref matrixin,ref matrixout,ref matrixwrite,(int)D.valve1___);
                 else runvalve4con___(iEllapsed,ref matrixin,ref matrixout,ref matrixwrite,(int)D.valve2___);
                 break;
          case 4:switch (D.etat___)
                 {
                                case 0:runvalve4con___(iEllapsed,ref matrixin,ref matrixout,ref matrixwrite,(int)D.valve2___);
                                     break;
                                case 1:runvalve4con___(iEllapsed,ref matrixin,ref matrixout,ref matrixwrite,(int)D.valve1___);
                                     break; 
                                case 2:runvalve4con___(iEllapsed,ref matrixin,ref matrixout,ref matrixwrite,(int)D.valve3___);
                                     break;    
                  }
                  break;
          case 5:if (D.etat___!=0) runvalve5con___(iEllapsed,ref matrixin,ref matrixout,ref matrixwrite,(int)D.valve1___);
                 else runvalve5con___(iEllapsed,ref matrixin,ref matrixout,ref matrixwrite,(int)D.valve2___);
                 break;
          case 6:switch (D.etat___)
                 {
                                case 0:runvalve5con___(iEllapsed,ref matrixin,ref matrixout,ref matrixwrite,(int)D.valve2___);
                                     break;
                                case 1:runvalve5con___(iEllapsed,ref matrixin,ref matrixout,ref matrixwrite,(int)D.valve1___);
                                     break; 
                                case 2:runvalve5con___(iEllapsed,ref matrixin,ref matrixout,ref matrixwrite,(int)D.valve3___);
                                     break;    
                  }
                  break;
          // Model 8 maps etat 0 to valve4 and 2 to valve2, unlike models 1, 4, 6 and 7, where 0
          // selects valve2 and 2 selects valve3; it is also the only model that uses an etat of 3.
          case 8:switch (D.etat___)
                 {
                                case 0:runvalve5con___(iEllapsed,ref matrixin,ref matrixout,ref matrixwrite,(int)D.valve4___);
                                     break;
                                case 1:runvalve5con___(iEllapsed,ref matrixin,ref matrixout,ref matrixwrite,(int)D.valve1___);
                                     break; 
                                case 2:runvalve5con___(iEllapsed,ref matrixin,ref matrixout,ref matrixwrite,(int)D.valve2___);
                                     break;   
                                case 3:runvalve5con___(iEllapsed,ref matrixin,ref matrixout,ref matrixwrite,(int)D.valve3___);
                                     break;    
                  }
                  break;  
          case 7:switch (D.etat___)
                 {
                                case 0:runvalve6con___(iEllapsed,ref matrixin,ref matrixout,ref matrixwrite,(int)D.valve2___);
                                     break;
                                case 1:runvalve6con___(iEllapsed,ref matrixin,ref matrixout,ref matrixwrite,(int)D.valve1___);
                                     break; 
                                case 2:runvalve6con___(iEllapsed,ref matrixin,ref matrixout,ref matrixwrite,(int)D.valve3___);
                                     break;    
                  }
                  break;    
          default:break;            
         }
     }
   public override void init___()
     {int i;
      // OR-ing the flag requests a redraw without clearing any other bits that are already set.
      D.pleaseredraw___ |=1;
      for (i=0;i<16;i++) D.rs___[i]=0;
      D.yengine_e___ = 0;
      D.yengine___ = 0;
      D.lastevent___=-1;
      D.lastetat___=0;
      D.etat___=0;
      D.internaletat1___=0;
      D.internaletat2___=0;
      // Three-position models start centred at etat 2.
      if (D.model___==1 || D.model___==4 || D.model___==6 || D.model___==8 || D.model___==7) D.etat___=2;
      if ((D.model___==2) || (D.model___==0) ||(D.model___==3) || (D.model___==5))
        {
         // For two-position models, a side-2 spring or detent drive (kind 1 or 18) takes
         // precedence over one on side 1, because its assignment runs second.
         if (D.drive1___==1 || D.driveb1___==1||D.drive1___==18 || D.driveb1___==18) D.etat___=1;
         if (D.drive2___==1 || D.driveb2___==1||D.drive2___==18 || D.driveb2___==18) D.etat___=0;
        }
      // Width depends on the number of ports and positions; the height is always 60.
      if (D.model___==2) {D.largeur___=180;D.hauteur___=60;}
      if (D.model___==0 || D.model___==3) {D.largeur___=200;D.hauteur___=60;}
      if (D.model___==1 || D.model___==4) {D.largeur___=250;D.hauteur___=60;}
      if (D.model___==5) {D.largeur___=220;D.hauteur___=60;}
      if (D.model___==6) {D.largeur___=280;D.hauteur___=60;}
      if (D.model___==8) {D.largeur___=340;D.hauteur___=60;}
      if (D.model___==7) {D.largeur___=280;D.hauteur___=60;}
      // The cached values are set to ones that can never match, so the first cycle after init
      // always sees a change.
      D.flux___=0;_lastetat=0xFFFFFFFF;_lastpetat=-1;
     }   
     /// <summary>
    /// Field order, types and SizeConst values define the unmanaged block that dllinit___
    /// allocates and validatedata___ copies; the panel (asiproperties) edits these fields by name.
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 8)]
    public class datas
    {
      // Keep all fields public !!!
      public int posx___;
      public int posy___;
      public int rotation___;
      public uint largeur___;
      public uint hauteur___;
      public uint selectionne___;
      public uint model___;
      public uint valve1___;
      public uint valve2___;
      public uint valve3___;
      public uint valve4___;
      public uint drive1___;
      public uint drive2___;
      public uint driveb1___;
      public uint driveb2___;
      [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 512)]
      public char[] drive1elecmecsymbol___;
      [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 512)]
      public char[] drive2elecmecsymbol___;
      [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 512)]
      public char[] driveb1elecmecsymbol___;
      [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 512)]
      public char[] driveb2elecmecsymbol___;
      [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 512)]
      public char[] desi___;
      [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 512)]
      public char[] ref___;
      [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 512)]
      public char[] fourni___;
      public int proportionnal___;
      public int pleaseredraw___;
      public uint etat___;
      public uint lastetat___;
      public int internaletat1___;
      public int internaletat2___;
      public double openprc1___;
      public double openprc2___;
      public uint num___;
      public int mec2apos1x___;
      public int mec2apos1y___;
      public int mec2apos2x___;
      public int mec2apos2y___;
      public int mec2bpos1x___;
      public int mec2bpos1y___;
      public int mec2bpos2x___;
      public int mec2bpos2y___;
      public int drive1elecmecvalue___;
      public int drive2elecmecvalue___;
      public int driveb1elecmecvalue___;
      public int driveb2elecmecvalue___;
      public int quickread1___;
      public int quickread2___;
      public int quickreadb1___;
      public int quickreadb2___;
      public int drive1pneuvalue___;
      public int drive2pneuvalue___;
      public int driveb1pneuvalue___;
      public int driveb2pneuvalue___;
      public int pneucmdpos1___;
      public int pneucmdpos2___;
      public int pneucmdposb1___;
      public int pneucmdposb2___;
      public int eleccmdpos1___;
      public int eleccmdpos2___;
      public int eleccmdposb1___;
      public int eleccmdposb2___;
      public double seuilpneu1A___;
      public double seuilpneu2A___;
      public double seuilpneu1B___;
      public double seuilpneu2B___;
      public uint visuelec21___;
      public uint visuelec31___;
      public uint visuelec22___;
      public uint visuelec32___;
      public uint visuelecb21___;
      public uint visuelecb31___;
      public uint visuelecb22___;
      public uint visuelecb32___;
      public int visuetat1___;
      public int visuetat2___;
      public int visuetat3___;
      public int visuetat4___;
      public int visuetat5___;
      public int visuetat6___;
      public int yengine_e___;
      public int yengine___;
      public int lastevent___;
      [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 16)]
      public int[] rs___;
      public double flux___;
    }
    public datas D = new datas();
    private System.IntPtr acodata;
    uint _lastetat;
    int _lastpetat;
}
