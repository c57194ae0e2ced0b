CREATE INDEX IF NOT EXISTS idx_Casus     ON Casus   ( RefPatID    );
CREATE INDEX IF NOT EXISTS idx_Drug      ON Drug    ( DefModelID  );
CREATE INDEX IF NOT EXISTS idx_Model     ON Model   ( RefDrugID   );
CREATE INDEX IF NOT EXISTS idx_ModelDia  ON Model   ( RefModDiaID );
CREATE INDEX IF NOT EXISTS idx_ModelName ON Model   ( ModelName   );
CREATE INDEX IF NOT EXISTS idx_HashCode  ON Diagram ( HashCode    );
